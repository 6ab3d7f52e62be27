namespace HotelBookingEngine
{
    /// <summary>
    /// What the engine calls on every hotel supplier
    /// </summary>
    public interface IHotel
    {
        void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response);
        string Price(HotelSearchRQ pSearchRequest, string HotelId);
        string CheckRates(CheckRatesRQ CheckRatesRequest);
        string Book(HotelBookRQ BookRequest);
        string CancelBookingRQRS(HotelCancelRQRS CancelRequest);
    }

    public enum HotelSource
    {
        HotelsPro = 45
    }
}
