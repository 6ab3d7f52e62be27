/*
 * Plain records that Audit writes: AuditLog is one JSON line of the event or booking log,
 * BookingDetail is the JSON file saved for one booking, and AuditError is the XML returned to
 * describe an error.
 */
using System;

namespace Auditer
{
    /// <summary>
    /// One record of the event log or the booking log
    /// </summary>
    public class AuditLog
    {
        /// <summary>
        /// Audit fills Time from local DateTime.Now.
        /// </summary>
        public DateTime Time { get; set; }
        public string TraceId { get; set; }
        public string EventType { get; set; }
        public string Message { get; set; }
        public string Detail { get; set; }
        public string Source { get; set; }
        /// <summary>
        /// Audit's Add and HotelBookingLog default Success to false unless the caller passes true.
        /// </summary>
        public bool Success { get; set; }
        public string Request { get; set; }
        public string Response { get; set; }
        /// <summary>
        /// HotelCount and RoomCount stay 0 unless Add is given counts; booking log lines never set
        /// them.
        /// </summary>
        public int HotelCount { get; set; }
        public int RoomCount { get; set; }
    }

    /// <summary>
    /// One booking's record
    /// </summary>
    public class BookingDetail
    {
        public DateTime Time { get; set; }
        /// <summary>
        /// Audit also uses FileBookingId to name the saved file
        /// Bookings/&lt;FileBookingId&gt;.json.
        /// </summary>
        public string FileBookingId { get; set; }
        public string TraceId { get; set; }
        public string Source { get; set; }
        public string UserName { get; set; }
        public string Status { get; set; }
        public string SupplierRequest { get; set; }
        public string SupplierResponse { get; set; }
        public string BookRequest { get; set; }
        public string BookResponse { get; set; }
        public string SourceCode { get; set; }
    }

    /// <summary>
    /// Serialized as XML through Common.Serialize, not as JSON like the other two records.
    /// </summary>
    public class AuditError
    {
        public string Message { get; set; }
        public string TraceId { get; set; }
    }
}
