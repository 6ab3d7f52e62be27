using Auditer;
using Core;
using HotelBookingEngine;
using HotelsProApi;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace HotelSources.Tests
{
    /// <summary>
    /// The HotelsPro API stand-in on a free 127.0.0.1 port, HotelsPro.HotelActionURL pointed at it, and the engine's
    /// jobs run once each, in the engine's order, on one trace id (each job runs the ones before it first)
    /// </summary>
    public class EngineRun : IDisposable
    {
        private readonly StandInApi api;
        private HotelSearchRS searched, filtered;
        private HotelRoomRS priced;
        private CheckRatesRS checkedRates;
        private HotelBookRS booked;
        private HotelCancelRQRS cancelled;

        public readonly string TraceId = Guid.NewGuid().ToString();
        public readonly DateTime CheckIn = DateTime.Today.AddDays(20);
        public HotelSearchRQ SearchRequest;

        public EngineRun()
        {
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            HotelsPro.HotelActionURL = "http://127.0.0.1:" + ((IPEndPoint)freePort.LocalEndpoint).Port + "/api/v2/";
            freePort.Stop();
            // These credentials match Mapping("PRO", "secret"); a mapping with any other password
            // is answered with 401.
            api = new StandInApi(HotelsPro.HotelActionURL, "agent", "secret");
            api.Start();
            SearchRequest = NewSearchRequest(TraceId, Mapping("PRO", "secret"));
        }

        public void Dispose()
        {
            api.Dispose();
        }

        public static List<AgentSupplierMapping> Mapping(string supplierCode, string password)
        {
            // Tests use "PRO" for a mapping that the HotelsPro source acts on and "HB" for one it
            // ignores. Only the password varies otherwise.
            return new List<AgentSupplierMapping> { new AgentSupplierMapping { SupplierCode = supplierCode, UserName = "agent", Password = password, Currency = "EUR", IsActive = true } };
        }

        // Dubai, 3 nights, two rooms: 2 adults and a child of 5, then 1 adult
        public HotelSearchRQ NewSearchRequest(string traceId, List<AgentSupplierMapping> mapping)
        {
            return new HotelSearchRQ
            {
                TraceId = traceId,
                Agent = new Agent { UserName = "engine" },
                AgentSupplierMapping = mapping,
                GeneralInfo = new GeneralInfo { ClientNationality = "GB", RequestedCurrency = "EUR" },
                Request = new Request
                {
                    HotelCity = new HotelCity { GTCityId = "DXB1", CityName = "Dubai", CountryCode = "AE", HotelsProCode = "DXB" },
                    StayDateRange = new StayDateRange { Start = CheckIn, End = CheckIn.AddDays(3) },
                    Rooms = new[]
                    {
                        new RoomStayCandidatesType { GuestCounts = new[] { new GuestCountType { PaxCode = "10", Count = 2 }, new GuestCountType { PaxCode = "8", Count = 1, Age = "5" } } },
                        new RoomStayCandidatesType { GuestCounts = new[] { new GuestCountType { PaxCode = "10", Count = 1 } } }
                    }
                }
            };
        }

        public static HotelSearchRS Search(HotelSearchRQ request)
        {
            // The response is created here because IHotel.Search fills it through its ref
            // parameter.
            HotelSearchRS response = new HotelSearchRS();
            ((IHotel)new HotelsPro()).Search(request, ref response);
            return response;
        }

        /// <summary>
        /// ??= runs the search on first read only; every later read and every later job reuses this
        /// answer.
        /// </summary>
        public HotelSearchRS Searched => searched ??= Search(SearchRequest);

        /// <summary>
        /// Reading Searched first makes the plain search run before the meal-filtered one.
        /// </summary>
        public HotelSearchRS FilteredByMeal => filtered ??= Searched == null ? null : Search(WithMealType("BB"));

        /// <summary>
        /// Price gets the HotelCode that the search returned for Marina Palm Hotel
        /// ("2001|HP10001"), and its JSON answer is deserialized.
        /// </summary>
        public HotelRoomRS Priced => priced ??= Common.Deserialize<HotelRoomRS>(((IHotel)new HotelsPro()).Price(SearchRequest, Searched.HotelStays.Single(h => h.BasicPropertyInfo.HotelName == "Marina Palm Hotel").BasicPropertyInfo.HotelCode));

        public RoomsType Room => Priced.RoomTypes.First();

        public CheckRatesRS CheckedRates => checkedRates ??= Common.Deserialize<CheckRatesRS>(((IHotel)new HotelsPro()).CheckRates(new CheckRatesRQ
        {
            TraceId = TraceId,
            AgentSupplierMapping = SearchRequest.AgentSupplierMapping,
            Agent = SearchRequest.Agent,
            StayDateRange = SearchRequest.Request.StayDateRange,
            Accommodation = new Accommodation { RoomTypeCode = Room.RoomTypeCode }
        }));

        public HotelBookRS Booked => booked ??= CheckedRates == null ? null : Common.Deserialize<HotelBookRS>(((IHotel)new HotelsPro()).Book(new HotelBookRQ
        {
            TraceId = TraceId,
            FileBookingId = "FB-" + TraceId,
            AgentSupplierMapping = SearchRequest.AgentSupplierMapping,
            Agent = SearchRequest.Agent,
            StayDateRange = SearchRequest.Request.StayDateRange,
            Remarks = "Late arrival",
            Rooms = new[]
            {
                new BookRoom { Adults = new[] { new Guest { FirstName = "Ann", LastName = "Lee" }, new Guest { FirstName = "Bo", LastName = "Lee" } }, Childs = new[] { new Guest { FirstName = "Cy", LastName = "Lee", Age = 5 } } },
                new BookRoom { Adults = new[] { new Guest { FirstName = "Di", LastName = "Ray" } } }
            }
        }));

        /// <summary>
        /// Cancels by the SupplierRef that Book returned, so reading this runs every earlier job.
        /// </summary>
        public HotelCancelRQRS Cancelled => cancelled ??= Common.Deserialize<HotelCancelRQRS>(((IHotel)new HotelsPro()).CancelBookingRQRS(new HotelCancelRQRS
        {
            TraceId = TraceId,
            AgentSupplierMapping = SearchRequest.AgentSupplierMapping,
            SupplierRef = Booked.SupplierRef
        }));

        public HotelSearchRQ WithMealType(string mealType)
        {
            // Builds a fresh request rather than changing SearchRequest, so Priced and the later
            // jobs still use a request with no meal type. The trace id and mapping stay the run's
            // own.
            HotelSearchRQ request = NewSearchRequest(TraceId, SearchRequest.AgentSupplierMapping);
            request.Request.MealType = mealType;
            return request;
        }
    }

    public class HotelsProJobTests : IClassFixture<EngineRun>
    {
        private readonly EngineRun run;

        public HotelsProJobTests(EngineRun run)
        {
            this.run = run;
        }

        private string Day(int daysBeforeCheckIn)
        {
            // Day(0) is the check-in day itself, in the same format as the policy text.
            return run.CheckIn.AddDays(-daysBeforeCheckIn).ToString("yyyy-MM-dd");
        }

        #region Jobs

        [Fact]
        public void SearchFindsTheKnownHotelsWithTheirCheapestPrice()
        {
            // ToDictionary also throws on a repeated hotel name. TotalAmount is each hotel's
            // cheapest price. For Creek Side Inn, the only offer with a selling factor is HP10002
            // at 55 plus 12 for BE: 3 x ((2 x 67 + 39.5) + 67) = 721.50, and 721.50 x 1.05 =
            // 757.575, which rounds to 757.58.
            Dictionary<string, HotelStay> hotels = run.Searched.HotelStays.ToDictionary(h => h.BasicPropertyInfo.HotelName);

            Assert.Equal(new[] { "Creek Side Inn", "Desert Rose Suites", "Marina Palm Hotel" }, hotels.Keys.OrderBy(n => n));
            Assert.Equal("2001|HP10001", hotels["Marina Palm Hotel"].BasicPropertyInfo.HotelCode);
            Assert.Equal("0|HP10003", hotels["Desert Rose Suites"].BasicPropertyInfo.HotelCode);
            // 3 nights of the twin room only: (2 x 60 + 60 / 2) + 60
            Assert.Equal(630.00m, hotels["Marina Palm Hotel"].TotalAmount);
            // the minimum selling price (5% over the price) where it is higher
            Assert.Equal(757.58m, hotels["Creek Side Inn"].TotalAmount);
            Assert.Equal("RO,BB,HB,AI", run.Searched.Filter.Meals);
        }

        [Fact]
        public void SearchAgainWithAMealTypeRefiltersTheSavedAnswer()
        {
            HotelSearchRS filtered = run.FilteredByMeal;

            // Desert Rose Suites offers only RO and AI, so a BB filter drops it.
            Assert.Equal(new[] { "Creek Side Inn", "Marina Palm Hotel" }, filtered.HotelStays.Select(h => h.BasicPropertyInfo.HotelName).OrderBy(n => n));
            // 3 nights of the deluxe room with breakfast: (2 x 92 + 52) + 92
            Assert.Equal(984.00m, filtered.HotelStays.Single(h => h.BasicPropertyInfo.HotelName == "Marina Palm Hotel").TotalAmount);
            Assert.Equal("BB", filtered.Filter.Meals);
        }

        [Fact]
        public void PriceListsTheHotelsRoomsWithBoardPriceAndCancelPolicy()
        {
            HotelRoomRS hotel = run.Priced;

            Assert.Equal(("Marina Palm Hotel", "14:00", "12:00", "Dubai"), (hotel.HotelName, hotel.CheckInTime, hotel.CheckOutTime, hotel.CityName));
            Assert.Equal(4, hotel.RoomTypes.Length);
            Assert.Equal("Deluxe-Double room, sea view, Deluxe-Double room, sea view", run.Room.RoomType);
            // 840.00 = 3 x ((2 x 80 + 80 / 2) + 80); RO adds no supplement.
            Assert.Equal(("Room Only, Room Only", "RO", 840.00m), (run.Room.BoardBasis, run.Room.FilterMealType, run.Room.TotalPrice));
            // Each window ends the day before the next one starts, and the last ends on check-in
            // day.
            Assert.Equal("50% charge from " + Day(7) + " to " + Day(3) + "\n100% charge from " + Day(2) + " to " + Day(0), run.Room.CnxPolicy);
            RoomsType twin = hotel.RoomTypes.Single(r => r.RoomType == "Standard twin room, Standard twin room");
            Assert.True(twin.NonRefundable);
        }

        [Fact]
        public void CheckRatesConfirmsTheTotalAndPenalties()
        {
            CheckRatesRS rates = run.CheckedRates;

            // TotalAmount is text here and equals the priced room's 840.00.
            Assert.Equal(("Success", "840.00"), (rates.Status, rates.TotalAmount));
            Assert.Equal(new[] { 50m, 100m }, rates.CancelPolicies.CancelPenalties.Select(p => p.AmountPercent.Percent));
            Assert.Equal(Day(7), rates.CancelPolicies.CancelPenalties[0].Start.ToString("yyyy-MM-dd"));
            // The deluxe offer's additional_info, followed by a line break tag.
            Assert.Equal("Tourism fee payable at the hotel.<br/>", rates.ImportantInfo);
        }

        [Fact]
        public void BookConfirmsTheCheckedRoom()
        {
            HotelBookRS booking = run.Booked;

            Assert.Equal("Success", booking.Status);
            Assert.StartsWith("B", booking.SupplierRef);
            Assert.Equal(2, booking.CancelPolicies.CancelPenalties.Length);
            Assert.Contains("Ann Lee and 3 more guest(s)", booking.ImportantInfo);
            Assert.Contains("<b>Customer Remarks:</b>Late arrival", booking.ImportantInfo);
            // The booking is saved under the FileBookingId, "FB-" plus the trace id.
            Assert.True(Audit.IsExist("Bookings/FB-" + run.TraceId, "json"));
        }

        [Fact]
        public void CancelConfirmsTheBooking()
        {
            HotelCancelRQRS cancellation = run.Cancelled;

            Assert.Equal(run.Booked.SupplierRef, cancellation.CancelId);
            Assert.Equal("Confirmed", cancellation.CancelStatus);
        }

        #endregion

        #region Error paths

        [Fact]
        public void PriceOfAnUnmappedHotelComesFromItsTempListRow()
        {
            // Prices the hotel whose search code is "0|HP10003", with the same request as the main
            // run.
            HotelRoomRS hotel = Common.Deserialize<HotelRoomRS>(((IHotel)new HotelsPro()).Price(run.SearchRequest, run.Searched.HotelStays.Single(h => h.BasicPropertyInfo.HotelCode == "0|HP10003").BasicPropertyInfo.HotelCode));

            Assert.Equal(("Desert Rose Suites", "16:00", "10:00"), (hotel.HotelName, hotel.CheckInTime, hotel.CheckOutTime));
            // HP10003 has one offer with two meal types, RO and AI.
            Assert.Equal(2, hotel.RoomTypes.Length);
        }

        [Fact]
        public void WithoutCredentialsForHotelsProNothingIsSent()
        {
            string traceId = Guid.NewGuid().ToString();

            // With no "PRO" mapping, the test expects an empty answer and no saved search request.
            HotelSearchRS response = EngineRun.Search(run.NewSearchRequest(traceId, EngineRun.Mapping("HB", "secret")));

            Assert.Empty(response.HotelStays);
            Assert.False(Audit.IsExist("HP/Search/RQ_" + traceId, "json"));
        }

        [Fact]
        public void AWrongPasswordFindsNoHotelAndLogsTheFailure()
        {
            string traceId = Guid.NewGuid().ToString();

            HotelSearchRS response = EngineRun.Search(run.NewSearchRequest(traceId, EngineRun.Mapping("PRO", "wrong")));

            Assert.Empty(response.HotelStays);
            // EventLog.txt holds one JSON AuditLog per line; Single fails if this trace id appears
            // on no line or on several.
            AuditLog failure = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Audit", "EventLog.txt")).Select(JsonConvert.DeserializeObject<AuditLog>).Single(l => l.TraceId == traceId);
            Assert.Equal(("exception while supplier interation: Exception", false), (failure.Message, failure.Success));
            Assert.Contains("401", failure.Response);
        }

        [Fact]
        public void ACancelTheSupplierRefusesReturnsItsError()
        {
            string response = ((IHotel)new HotelsPro()).CancelBookingRQRS(new HotelCancelRQRS { TraceId = Guid.NewGuid().ToString(), AgentSupplierMapping = run.SearchRequest.AgentSupplierMapping, SupplierRef = "B999999" });

            // The test expects the failure to come back as a serialized AuditError in the returned
            // string, not as a thrown exception.
            Assert.Contains("(404) Not Found", Common.Deserialize<AuditError>(response).Message);
        }

        #endregion
    }
}
