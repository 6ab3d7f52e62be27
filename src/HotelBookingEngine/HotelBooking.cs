/*
 * Request and response shapes for the jobs after pricing: checking a room's rate, booking, and
 * cancelling. Each request carries the TraceId and the agent's supplier mappings, and the check
 * and book requests also carry the Agent and stay dates. A room is chosen by
 * Accommodation.RoomTypeCode, and a booking is later addressed by the SupplierRef from the book
 * response.
 */
using System.Collections.Generic;

namespace HotelBookingEngine
{
    #region Check Rates

    public class CheckRatesRQ
    {
        public string TraceId { get; set; }
        /// <summary>
        /// Credentials.getCredentials picks the first mapping whose SupplierCode and IsActive
        /// match, to get the supplier login and currency.
        /// </summary>
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public Accommodation Accommodation { get; set; }
        public StayDateRange StayDateRange { get; set; }
        public Agent Agent { get; set; }
    }

    public class Accommodation
    {
        public string RoomTypeCode { get; set; }
    }

    public class CheckRatesRS
    {
        public string TraceId { get; set; }
        public string Status { get; set; }
        public string TotalAmount { get; set; }
        public CancelPenaltiesType CancelPolicies { get; set; }
        public string ImportantInfo { get; set; }
    }

    #endregion

    #region Book

    public class HotelBookRQ
    {
        public string TraceId { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        /// <summary>
        /// Audit.InsertBookingDetail uses this id as the booking's file name.
        /// </summary>
        public string FileBookingId { get; set; }
        /// <summary>
        /// Program builds one BookRoom per requested room, in the search request's room order.
        /// </summary>
        public BookRoom[] Rooms { get; set; }
        public string Remarks { get; set; }
        public StayDateRange StayDateRange { get; set; }
        public Agent Agent { get; set; }
    }

    public class BookRoom
    {
        public Guest[] Adults { get; set; }
        /// <summary>
        /// Only children carry a meaningful Age; adults keep the default 0.
        /// </summary>
        public Guest[] Childs { get; set; }
    }

    public class Guest
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int Age { get; set; }
    }

    public class HotelBookRS
    {
        public string FileBookingId { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Program treats an empty or missing SupplierRef as no booking and skips cancellation.
        /// </summary>
        public string SupplierRef { get; set; }
        public CancelPenaltiesType CancelPolicies { get; set; }
        public string ImportantInfo { get; set; }
    }

    #endregion

    #region Cancel

    /// <summary>
    /// Program fills only TraceId, the mappings and SupplierRef; it leaves CancelId and
    /// CancelStatus unset.
    /// </summary>
    public class HotelCancelRQRS
    {
        public string TraceId { get; set; }
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        public string SupplierRef { get; set; }
        public string CancelId { get; set; }
        public string CancelStatus { get; set; }
    }

    #endregion
}
