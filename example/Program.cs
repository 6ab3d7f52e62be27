// The engine's part, and no more: creates HotelsPro as an IHotel and runs every job on a saved search request,
// printing what each call returns. Usage: dotnet run --project example -- <request.xml> [MEAL]
using Core;
using HotelBookingEngine;
using HotelSources;
using System;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: dotnet run --project example -- <request.xml> [MEAL]");
                return;
            }
            // When the HotelsProApiUrl app setting is missing, the ?? keeps the HotelActionURL
            // value already set on HotelsPro.
            HotelsPro.HotelActionURL = ConfigurationManager.AppSettings["HotelsProApiUrl"] ?? HotelsPro.HotelActionURL;
            HotelSearchRQ request = Common.Deserialize<HotelSearchRQ>(File.ReadAllText(args[0]));
            IHotel hotels = new HotelsPro();

            // HotelSearchRS starts with an empty HotelStays list and a Filter, so Search gets a
            // response it can add to.
            HotelSearchRS searched = new HotelSearchRS();
            hotels.Search(request, ref searched);
            Print("Search", Common.Serialize(searched));
            if (args.Length > 1)
            {
                // The file is read again to get a second request object, so setting MealType here
                // leaves `request` unchanged for the Price, CheckRates and Book calls that reuse
                // it.
                HotelSearchRQ mealRequest = Common.Deserialize<HotelSearchRQ>(File.ReadAllText(args[0]));
                mealRequest.Request.MealType = args[1];
                HotelSearchRS filtered = new HotelSearchRS();
                hotels.Search(mealRequest, ref filtered);
                Print("Search " + args[1], Common.Serialize(filtered));
            }
            // Only the first hotel of the unfiltered search goes on to pricing; the meal-filtered
            // result is only printed.
            HotelStay hotel = searched.HotelStays.FirstOrDefault();
            if (hotel == null)
            {
                Console.WriteLine("No hotel found: stopping.");
                return;
            }

            string priced = hotels.Price(request, hotel.BasicPropertyInfo.HotelCode);
            Print("Price " + hotel.BasicPropertyInfo.HotelCode, priced);
            // Read gives null when the Price text is not HotelRoomRS XML, and the ?. chain also
            // turns a missing RoomTypes into a null room.
            RoomsType room = Read<HotelRoomRS>(priced)?.RoomTypes?.FirstOrDefault();
            if (room == null)
            {
                Console.WriteLine("No room found: stopping.");
                return;
            }

            // The chosen room is identified to CheckRates only by its RoomTypeCode; the dates,
            // agent and supplier mappings are copied from the search request.
            Print("CheckRates " + room.RoomType, hotels.CheckRates(new CheckRatesRQ { TraceId = request.TraceId, AgentSupplierMapping = request.AgentSupplierMapping, Agent = request.Agent, StayDateRange = request.Request.StayDateRange, Accommodation = new Accommodation { RoomTypeCode = room.RoomTypeCode } }));

            // One guest a person of the request's rooms
            BookRoom[] rooms = request.Request.Rooms.Select((r, i) => new BookRoom
            {
                Adults = Enumerable.Range(1, r.GuestCounts.Where(g => g.PaxCode == "10").Sum(g => g.Count)).Select(n => new Guest { FirstName = "Adult" + n, LastName = "Room" + (i + 1) }).ToArray(),
                Childs = r.GuestCounts.Where(g => g.PaxCode == "8" && g.Count > 0).SelectMany(g => g.Age.Split(',').Take(g.Count)).Select((age, n) => new Guest { FirstName = "Child" + (n + 1), LastName = "Room" + (i + 1), Age = int.Parse(age) }).ToArray()
            }).ToArray();
            // Each request room becomes one BookRoom whose guests have made-up names. Adults are
            // the summed counts of PaxCode "10". Children take the first Count comma-separated
            // ages of each PaxCode "8" entry. For example, room 1 with {10, 2} and {8, 1, "5,7"}
            // gives Adult1 and Adult2, both with LastName Room1, and Child1 aged 5. FileBookingId
            // is "EX-" plus the TraceId.
            string booked = hotels.Book(new HotelBookRQ { TraceId = request.TraceId, FileBookingId = "EX-" + request.TraceId, AgentSupplierMapping = request.AgentSupplierMapping, Agent = request.Agent, StayDateRange = request.Request.StayDateRange, Rooms = rooms });
            Print("Book", booked);
            // Cancellation only runs when Book returned a HotelBookRS with a non-empty
            // SupplierRef, since that reference is what it cancels.
            string supplierRef = Read<HotelBookRS>(booked)?.SupplierRef;
            if (string.IsNullOrEmpty(supplierRef))
            {
                Console.WriteLine("No booking made: stopping.");
                return;
            }

            Print("CancelBookingRQRS " + supplierRef, hotels.CancelBookingRQRS(new HotelCancelRQRS { TraceId = request.TraceId, AgentSupplierMapping = request.AgentSupplierMapping, SupplierRef = supplierRef }));
        }

        private static void Print(string job, string response)
        {
            Console.WriteLine("== " + job);
            // An empty response is shown as a placeholder so it is not taken for a blank line.
            Console.WriteLine(response == string.Empty ? "(nothing returned)" : response);
        }

        // The response as T, or null where the call returned nothing or something else (an error)
        private static T Read<T>(string xml) where T : class
        {
            // XmlSerializer reports both malformed XML and an unexpected root element as
            // InvalidOperationException, so an error reply reads as null; other exceptions, such
            // as StringReader's ArgumentNullException for null text, are not caught.
            try { return Common.Deserialize<T>(xml); }
            catch (InvalidOperationException) { return null; }
        }
    }
}
