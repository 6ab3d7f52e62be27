/*
 * Search request and response shapes. A request gives a city or hotel, the stay dates and each
 * room's guest counts, along with the agent, the agent's supplier logins and a DataSet of hotel
 * data. The response holds one HotelStay per hotel found, plus a meal filter. Program reads a
 * request from an XML file and reuses its TraceId, Agent, mappings and dates for every later job.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace HotelBookingEngine
{
    #region Search Request

    public class HotelSearchRQ
    {
        public string TraceId { get; set; }
        public string EchoToken { get; set; }
        public Request Request { get; set; }
        public GeneralInfo GeneralInfo { get; set; }
        public Agent Agent { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public DataSet dsHotelData { get; set; }
    }

    public class Request
    {
        /// <summary>
        /// Program sets this from its second argument only for the extra filtered search.
        /// </summary>
        public string MealType { get; set; }
        public HotelRef HotelRef { get; set; }
        public HotelCity HotelCity { get; set; }
        /// <summary>
        /// One entry per room; Program books one BookRoom per entry.
        /// </summary>
        public RoomStayCandidatesType[] Rooms { get; set; }
        public StayDateRange StayDateRange { get; set; }
    }

    public class HotelRef
    {
        public string HotelId { get; set; }
    }

    public class HotelCity
    {
        public string GTCityId { get; set; }
        public string CityName { get; set; }
        public string CountryCode { get; set; }
        public string HotelsProHC { get; set; }
        public string HotelsProCode { get; set; }
    }

    public class RoomStayCandidatesType
    {
        public GuestCountType[] GuestCounts { get; set; }
    }

    public class GuestCountType
    {
        /// <summary>
        /// Program counts PaxCode "10" as adults and "8" as children; other codes are not booked.
        /// </summary>
        public string PaxCode { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// Holds comma-separated ages, one per child: Count 2 with "4,9". Program takes the first
        /// Count ages, so a shorter list gives fewer children, and int.Parse throws FormatException
        /// on a non-number.
        /// </summary>
        public string Age { get; set; }
    }

    public class StayDateRange
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }

    public class GeneralInfo
    {
        public string ClientNationality { get; set; }
        public string RequestedCurrency { get; set; }
    }

    public class Agent
    {
        public string UserName { get; set; }
    }

    public class AgentSupplierMapping
    {
        public string SupplierCode { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// getCredentials matches this exactly against the value it is asked for, together with
        /// SupplierCode.
        /// </summary>
        public bool IsActive { get; set; }
    }

    #endregion

    #region Search Response

    public class HotelSearchRS
    {
        /// <summary>
        /// Both start non-null, so a response can be added to and queried with FirstOrDefault
        /// before any search fills it.
        /// </summary>
        public Filter Filter { get; set; } = new Filter();
        public List<HotelStay> HotelStays { get; set; } = new List<HotelStay>();
    }

    public class Filter
    {
        public string Meals { get; set; }
    }

    public class HotelStay
    {
        public int SourceId { get; set; }
        public BasicPropertyInfoType BasicPropertyInfo { get; set; }
        public decimal TotalAmount { get; set; }
    }

    public class BasicPropertyInfoType
    {
        /// <summary>
        /// The supplier's code, or "GTHotelId|code" once GetCommonHotelInfo finds a mapped row.
        /// </summary>
        public string HotelCode { get; set; }
        public string HotelName { get; set; }
        public AddressType Address { get; set; }
        public string HotelDescription { get; set; }
        public string PropertyType { get; set; }
        public string HotelPictures { get; set; }
        public string Meals { get; set; }
        public string BedType { get; set; }
    }

    public class AddressType
    {
        /// <summary>
        /// GetCommonHotelInfo sets a single line from the Address column.
        /// </summary>
        public string[] AddressLines { get; set; }
    }

    #endregion
}
