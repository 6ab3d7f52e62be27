namespace Core
{
    /// <summary>
    /// Names of the events that the audit store logs
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Values are logged by name through ToString, so renaming one changes audit records.
        /// </summary>
        Cancel,
        HOTEL_ROOM_REQ,
        Book,
        BookRes,
        HotelBook,
        HotelSearch,
        SearchRequest,
        RoomRequest,
        CheckRates
    }
}
