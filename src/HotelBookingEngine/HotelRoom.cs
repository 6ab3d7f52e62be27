/*
 * Shapes of a priced hotel's response: the hotel's details and its room offers, each with a price,
 * board, flags and cancellation penalties. Program reads this XML back, takes the first RoomsType
 * and passes its RoomTypeCode to CheckRates. A penalty holds a percent and a Start..End window,
 * which CancelPolicy.getCnxPolicy turns into lines of text.
 */
using System;

namespace HotelBookingEngine
{
    #region Room Response

    public class HotelRoomRS
    {
        public string EchoToken { get; set; }
        public string TransactionIdentifier { get; set; }
        public DateTime TimeStamp { get; set; }
        /// <summary>
        /// HotelProperty.GetHotelData casts this to HotelSource to match the HotelSource column.
        /// </summary>
        public int SourceId { get; set; }
        /// <summary>
        /// The supplier's code; it is the second key of the static-data lookup.
        /// </summary>
        public string HotelCode { get; set; }
        public string HotelName { get; set; }
        public string Address { get; set; }
        public string HotelDescription { get; set; }
        public string CheckInTime { get; set; }
        public string CheckOutTime { get; set; }
        /// <summary>
        /// Set by HotelProperty only when the mapped row has a HotelPicture.
        /// </summary>
        public Image[] Images { get; set; }
        public string GTCityId { get; set; }
        public string CityName { get; set; }
        public string CountryCode { get; set; }
        public RoomsType[] RoomTypes { get; set; }
    }

    public class Image
    {
        public string Url { get; set; }
    }

    public class RoomsType
    {
        public string RoomType { get; set; }
        public string FilterMealType { get; set; }
        public string BoardBasis { get; set; }
        public string Status { get; set; }
        public bool CheckCNX { get; set; }
        public bool CheckRatesMandatory { get; set; }
        public bool NonRefundable { get; set; }
        public string AdditionalDetails { get; set; }
        public decimal TotalPrice { get; set; }
        public BasicAmenity RoomAmenities { get; set; }
        public string OtherFacilities { get; set; }
        /// <summary>
        /// Program sends this back as Accommodation.RoomTypeCode to check the room's rate.
        /// </summary>
        public string RoomTypeCode { get; set; }
        /// <summary>
        /// Starts non-null, but its CancelPenalties array can still be null; getCnxPolicy returns
        /// an empty string in that case.
        /// </summary>
        public CancelPenaltiesType CancelPolicies { get; set; } = new CancelPenaltiesType();
        public string CnxPolicy { get; set; }
    }

    /// <summary>
    /// Has no members, so it serializes as an empty element.
    /// </summary>
    public class BasicAmenity
    {
    }

    #endregion

    #region Cancel Policies

    public class CancelPenaltiesType
    {
        public CancelPenaltyType[] CancelPenalties { get; set; }
    }

    public class CancelPenaltyType
    {
        public AmountPercentType AmountPercent { get; set; }
        /// <summary>
        /// CancelPolicy.getCancelPolicyDeadLine sets the window, and getCnxPolicy prints both ends
        /// as yyyy-MM-dd.
        /// </summary>
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    public class AmountPercentType
    {
        public AmountPercentTypeBasisType BasisType { get; set; }
        /// <summary>
        /// Printed as-is: 50 gives "50% charge from &lt;Start&gt; to &lt;End&gt;".
        /// </summary>
        public decimal Percent { get; set; }
    }

    /// <summary>
    /// XmlSerializer reads enum names case-sensitively, so the lower-case cancellationPenaltyAmount
    /// must match exactly.
    /// </summary>
    public enum AmountPercentTypeBasisType
    {
        FirstNightAmtIncTax,
        Percent,
        cancellationPenaltyAmount
    }

    #endregion
}
