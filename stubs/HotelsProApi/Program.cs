// Stand-in for the HotelsPro API v2: the real API can't be reached from here, so this small working
// replacement serves what HotelSources.HotelsPro sends (search, provision, book, cancel) from a small
// in-memory inventory. Every answer is computed from the request; state lives in memory.
// Usage: dotnet run --project stubs/HotelsProApi -- [prefix] [user] [password]
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace HotelsProApi
{
    public class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/api/v2/";
            using StandInApi api = new StandInApi(prefix, args.Length > 1 ? args[1] : "agent", args.Length > 2 ? args[2] : "secret");
            api.Start();
            Console.WriteLine("HotelsPro API stand-in ready at " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class StandInApi : IDisposable
    {
        #region Inventory

        private record Offer(string HotelCode, string Destination, string Category, string Description, decimal AdultNightRate, string[] MealTypes, bool NonRefundable, decimal? MinimumSellingFactor, string AdditionalInfo);

        // Dubai (DXB) and Paris (PAR); HP19999 is known to no static data file
        private static readonly Offer[] Inventory =
        {
            new Offer("HP10001", "DXB", "Deluxe", "Double room, sea view", 80m, new[] { "RO", "BC", "HB" }, false, null, "Tourism fee payable at the hotel."),
            new Offer("HP10001", "DXB", null, "Standard twin room", 60m, new[] { "RO" }, true, null, ""),
            new Offer("HP10002", "DXB", "Superior", "Double room", 55m, new[] { "BE" }, false, 1.05m, ""),
            new Offer("HP10003", "DXB", "Studio", "Studio with kitchenette", 70m, new[] { "RO", "AI" }, false, null, ""),
            new Offer("HP19999", "DXB", "Standard", "Double room", 40m, new[] { "RO" }, false, null, ""),
            new Offer("HP20001", "PAR", "Classic", "Double room, courtyard", 95m, new[] { "BC" }, false, null, "City tax payable at the hotel."),
            new Offer("HP20002", "PAR", null, "Studio apartment", 75m, new[] { "RO" }, true, null, "")
        };

        // Supplement a person a night, by HotelsPro meal code
        private static readonly Dictionary<string, decimal> MealSupplements = new Dictionary<string, decimal> { { "RO", 0m }, { "BC", 12m }, { "BE", 12m }, { "HB", 30m }, { "AI", 70m } };

        #endregion

        private readonly HttpListener listener = new HttpListener();
        private readonly string basePath, authorization;
        private readonly Dictionary<string, JObject> products = new Dictionary<string, JObject>(), provisions = new Dictionary<string, JObject>(), bookings = new Dictionary<string, JObject>();
        private int lastCode;

        public StandInApi(string prefix, string userName, string password)
        {
            listener.Prefixes.Add(prefix);
            basePath = new Uri(prefix).AbsolutePath;
            authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
        }

        public void Start()
        {
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.Substring(basePath.Length);
            string code = path.Substring(path.IndexOf('/') + 1);
            JObject answer;
            try
            {
                if (request.Headers["Authorization"] != authorization)
                    throw new ApiError(401, "Invalid username/password.");
                if (request.HttpMethod == "GET" && path == "search/")
                    answer = Search(ParseForm(request.Url.Query.TrimStart('?')));
                else if (request.HttpMethod == "POST" && path.StartsWith("provision/"))
                    answer = Provision(code);
                else if (request.HttpMethod == "POST" && path.StartsWith("book/"))
                    answer = Book(code, ParseForm(new StreamReader(request.InputStream).ReadToEnd()));
                else if (request.HttpMethod == "POST" && path.StartsWith("cancel/"))
                    answer = Cancel(code);
                else
                    throw new ApiError(404, "Not found.");
                context.Response.StatusCode = 200;
            }
            catch (Exception error)
            {
                context.Response.StatusCode = error is ApiError apiError ? apiError.Status : 400;
                answer = new JObject { ["detail"] = error.Message };
            }
            byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        #region Search

        private JObject Search(List<KeyValuePair<string, string>> query)
        {
            if (!DateTime.TryParseExact(Value(query, "checkin"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime checkin)
                || !DateTime.TryParseExact(Value(query, "checkout"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime checkout))
                throw new ApiError(400, "checkin and checkout are required as yyyy-MM-dd.");
            if (checkout <= checkin)
                throw new ApiError(400, "checkout must be after checkin.");

            // pax: one a room, adults then each child's age
            JArray rooms = new JArray(query.Where(p => p.Key == "pax").Select(p => p.Value.Split(',').Select(int.Parse).ToArray())
                .Select(pax => new JObject { ["adult_quantity"] = pax[0], ["children_ages"] = new JArray(pax.Skip(1)) }));
            string[] hotelCodes = Value(query, "hotel_code")?.Split(',');
            string destination = Value(query, "destination_code");
            int nights = (checkout - checkin).Days;

            JArray results = new JArray();
            foreach (IGrouping<string, Offer> hotel in Inventory.Where(o => hotelCodes != null ? hotelCodes.Contains(o.HotelCode) : o.Destination == destination).GroupBy(o => o.HotelCode))
            {
                JArray hotelProducts = new JArray();
                foreach (Offer offer in hotel)
                {
                    foreach (string mealType in offer.MealTypes)
                    {
                        decimal price = nights * rooms.Sum(r => (int)r["adult_quantity"] * (offer.AdultNightRate + MealSupplements[mealType])
                                                              + r["children_ages"].Count() * (offer.AdultNightRate / 2 + MealSupplements[mealType]));
                        JObject product = new JObject
                        {
                            ["code"] = NextCode("P"),
                            ["hotel_code"] = offer.HotelCode,
                            ["checkin"] = checkin.ToString("yyyy-MM-dd"),
                            ["checkout"] = checkout.ToString("yyyy-MM-dd"),
                            ["price"] = Amount(price),
                            ["minimum_selling_price"] = offer.MinimumSellingFactor == null ? null : Amount(price * offer.MinimumSellingFactor.Value),
                            ["currency"] = Value(query, "currency"),
                            ["meal_type"] = mealType,
                            ["nonrefundable"] = offer.NonRefundable ? "true" : "false",
                            ["additional_info"] = offer.AdditionalInfo,
                            ["policies"] = Policies(offer, checkin),
                            ["rooms"] = new JArray(rooms.Select(r => new JObject { ["room_category"] = offer.Category, ["room_description"] = offer.Description, ["pax"] = r.DeepClone() }))
                        };
                        products[(string)product["code"]] = product;
                        hotelProducts.Add(product);
                    }
                }
                results.Add(new JObject { ["hotel_code"] = hotel.Key, ["products"] = hotelProducts });
            }
            return new JObject { ["count"] = results.Count, ["results"] = results };
        }

        // Free cancellation until 7 days before checkin, then 50%, and 100% from 2 days before; a non-refundable offer costs 100% now
        private static JArray Policies(Offer offer, DateTime checkin)
        {
            int daysLeft = Math.Max(0, (checkin - DateTime.Today).Days);
            (int Days, string Ratio)[] steps = offer.NonRefundable ? new[] { (daysLeft, "1.00") } : new[] { (7, "0.50"), (2, "1.00") };
            return new JArray(steps.Select(s => (Days: Math.Min(s.Days, daysLeft), s.Ratio)).GroupBy(s => s.Days).Select(g => g.Last())
                .Select(s => new JObject { ["days_remaining"] = s.Days, ["ratio"] = s.Ratio }));
        }

        #endregion

        #region Provision, Book, Cancel

        private JObject Provision(string productCode)
        {
            if (!products.TryGetValue(productCode, out JObject product))
                throw new ApiError(404, "Product " + productCode + " not found.");
            JObject provision = (JObject)product.DeepClone();
            provision["code"] = NextCode("V");
            provision["product_code"] = productCode;
            provisions[(string)provision["code"]] = provision;
            return provision;
        }

        // name=room,first,last,adult and name=room,first,last,child,age
        private JObject Book(string provisionCode, List<KeyValuePair<string, string>> form)
        {
            if (!provisions.TryGetValue(provisionCode, out JObject provision))
                throw new ApiError(404, "Provision " + provisionCode + " not found.");
            string[][] names = form.Where(p => p.Key == "name").Select(p => p.Value.Split(',').Select(Uri.UnescapeDataString).ToArray()).ToArray();
            JArray rooms = (JArray)provision["rooms"];
            for (int i = 0; i < rooms.Count; i++)
            {
                string room = (i + 1).ToString();
                int adults = names.Count(n => n[0] == room && n[3] == "adult");
                IEnumerable<int> childAges = names.Where(n => n[0] == room && n[3] == "child").Select(n => int.Parse(n[4])).OrderBy(a => a);
                if (adults != (int)rooms[i]["pax"]["adult_quantity"] || !childAges.SequenceEqual(rooms[i]["pax"]["children_ages"].Select(a => (int)a).OrderBy(a => a)))
                    throw new ApiError(400, "The names do not match the adults and children of room " + room + ".");
            }
            if (names.Any(n => int.Parse(n[0]) > rooms.Count))
                throw new ApiError(400, "The names name more rooms than were searched.");

            string specialRequest = Value(form, "special_request");
            JObject booking = new JObject
            {
                ["code"] = NextCode("B"),
                ["status"] = "succeeded",
                ["hotel_code"] = provision["hotel_code"],
                ["checkin"] = provision["checkin"],
                ["checkout"] = provision["checkout"],
                ["price"] = provision["price"],
                ["currency"] = provision["currency"],
                ["agency_ref_id"] = Value(form, "agency_ref_id"),
                ["policies"] = provision["policies"],
                ["detail"] = "Booked " + provision["hotel_code"] + " from " + provision["checkin"] + " to " + provision["checkout"] + " for " + names[0][1] + " " + names[0][2]
                             + " and " + (names.Length - 1) + " more guest(s)" + (string.IsNullOrEmpty(specialRequest) ? "." : "; special request: " + specialRequest + ".")
            };
            bookings[(string)booking["code"]] = booking;
            return booking;
        }

        private JObject Cancel(string bookingCode)
        {
            if (!bookings.Remove(bookingCode))
                throw new ApiError(404, "Booking " + bookingCode + " not found or already cancelled.");
            return new JObject { ["code"] = bookingCode, ["status"] = "cancelled" };
        }

        #endregion

        #region Helpers

        private static List<KeyValuePair<string, string>> ParseForm(string text)
        {
            return text.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .Select(p => new KeyValuePair<string, string>(p[0], p.Length > 1 ? p[1] : "")).ToList();
        }

        private static string Value(List<KeyValuePair<string, string>> form, string key)
        {
            string value = form.FirstOrDefault(p => p.Key == key).Value;
            return value == null ? null : Uri.UnescapeDataString(value);
        }

        private static string Amount(decimal amount)
        {
            return Math.Round(amount, 2).ToString("0.00", CultureInfo.InvariantCulture);
        }

        private string NextCode(string prefix)
        {
            return prefix + Interlocked.Increment(ref lastCode).ToString("D6");
        }

        private class ApiError : Exception
        {
            public int Status { get; }
            public ApiError(int status, string message) : base(message) { Status = status; }
        }

        #endregion
    }
}
