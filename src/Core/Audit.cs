/*
 * Keeps the engine's audit data as files in an Audit folder under the program's base directory. It
 * stores supplier payloads by name and extension, appends event and booking logs as one JSON
 * object per line, and saves each booking as an indented JSON file. SaveXml, FetchHotelXml and the
 * log appends all take the same FileLock, so within one process those reads and writes never
 * overlap. File paths for payloads and bookings come from GetPath.
 */
using Auditer;
using Newtonsoft.Json;
using System;
using System.IO;

namespace Core
{
    /// <summary>
    /// The engine's audit store: files under the Audit folder beside the running program
    /// </summary>
    public static class Audit
    {
        /// <summary>
        /// Resolved once when the class is first used.
        /// </summary>
        private static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "Audit");
        /// <summary>
        /// A single lock covers every file this class writes, so it only orders callers within this
        /// process.
        /// </summary>
        private static readonly object FileLock = new object();

        #region Supplier Files

        public static void SaveXml(string name, string content, string ext)
        {
            string path = GetPath(name, ext);
            lock (FileLock)
            {
                // The name may contain a subfolder, such as "Bookings/B1", so the file's own
                // directory is created first; an existing file is overwritten.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, content);
            }
        }

        public static string FetchHotelXml(string name, string ext)
        {
            string path = GetPath(name, ext);
            lock (FileLock)
            {
                // A missing file gives an empty string, not an exception.
                return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
            }
        }

        public static bool IsExist(string name, string ext)
        {
            return File.Exists(GetPath(name, ext));
        }

        private static string GetPath(string name, string ext)
        {
            // An empty extension defaults to xml: ("A1", "") gives Audit/A1.xml, and
            // ("Bookings/B1", "json") gives Audit/Bookings/B1.json.
            return Path.Combine(Folder, name + "." + (ext == "" ? "xml" : ext));
        }

        #endregion

        #region Logs

        public static void Add(string traceId, string eventType, string message, string detail, string source, bool success = false, string request = "", string response = "", int hotelCount = 0, int roomCount = 0)
        {
            AppendLine("EventLog.txt", new AuditLog { Time = DateTime.Now, TraceId = traceId, EventType = eventType, Message = message, Detail = detail, Source = source, Success = success, Request = request, Response = response, HotelCount = hotelCount, RoomCount = roomCount });
        }

        public static void HotelBookingLog(string traceId, string eventType, string message, string detail, string source, bool success = false)
        {
            // Goes to BookingLog.txt rather than EventLog.txt, and carries no request, response or
            // counts.
            AppendLine("BookingLog.txt", new AuditLog { Time = DateTime.Now, TraceId = traceId, EventType = eventType, Message = message, Detail = detail, Source = source, Success = success });
        }

        public static void InsertBookingDetail(string fileBookingId, string traceId, string source, string userName, string status, string supplierRequest, string supplierResponse, string bookRequest, string bookResponse, string sourceCode)
        {
            BookingDetail booking = new BookingDetail { Time = DateTime.Now, FileBookingId = fileBookingId, TraceId = traceId, Source = source, UserName = userName, Status = status, SupplierRequest = supplierRequest, SupplierResponse = supplierResponse, BookRequest = bookRequest, BookResponse = bookResponse, SourceCode = sourceCode };
            // One file per FileBookingId; saving the same id again replaces the earlier record.
            SaveXml("Bookings/" + fileBookingId, JsonConvert.SerializeObject(booking, Formatting.Indented), "json");
        }

        public static string SerializeError(string message, string traceId)
        {
            // Returns XML, unlike the JSON logs.
            return Common.Serialize(new AuditError { Message = message, TraceId = traceId });
        }

        private static void AppendLine(string fileName, AuditLog record)
        {
            lock (FileLock)
            {
                // Creating the folder on every append lets the first log write succeed before
                // anything else has made the folder.
                Directory.CreateDirectory(Folder);
                // Unindented JSON escapes newlines inside strings, so each record stays on exactly
                // one line of the file.
                File.AppendAllText(Path.Combine(Folder, fileName), JsonConvert.SerializeObject(record) + Environment.NewLine);
            }
        }

        #endregion
    }
}
