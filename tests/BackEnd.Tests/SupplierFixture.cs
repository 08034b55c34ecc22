using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HotelBookingEngine;
using HotelSources;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using SupplierApi;
using Xunit;

namespace BackEnd.Tests
{
    // Starts the supplier stand-in on a free loopback port and points the HTTP stack's proxy at it.
    public class SupplierFixture : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can stop the same server.
        /// </summary>
        private readonly WebApplication supplier;

        public SupplierFixture()
        {
            // Port 0 lets the OS choose a free port. After Start, Urls gives the address that was
            // actually bound.
            supplier = SupplierServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
            supplier.Start();
            WebRequest.DefaultWebProxy = new WebProxy(supplier.Urls.First());
        }

        public void Dispose()
        {
            // Blocks until the server has stopped.
            supplier.StopAsync().Wait();
        }
    }

    // One collection: the tests share the one stand-in that the HTTP stack's proxy points at.
    [CollectionDefinition("Supplier")]
    public class SupplierCollection : ICollectionFixture<SupplierFixture>
    {
    }

    public static class Requests
    {
        /// <summary>
        /// Requests built with this password succeed; SearchTests passes "wrong" to make the
        /// supplier call fail.
        /// </summary>
        public const string Password = "backend-secret";

        /// <summary>
        /// Fixed once per run at midnight 30 days ahead; every expected date in the tests is
        /// derived from it.
        /// </summary>
        public static readonly DateTime CheckIn = DateTime.Today.AddDays(30);

        /// <summary>
        /// Returns a single mapping. Only the code "WBS" selects this supplier, and other codes
        /// give "Credentials Not Found".
        /// </summary>
        public static List<AgentSupplierMapping> Mapping(string supplierCode, string password)
        {
            return new List<AgentSupplierMapping> { new AgentSupplierMapping { SupplierCode = supplierCode, UserName = "backend", Password = password } };
        }

        /// <summary>
        /// Each call makes a new TraceId, so saved responses of different tests never collide; a
        /// test that needs an earlier search copies its TraceId. The request asks for one room with
        /// two guests, from CheckIn to CheckIn + 3 days.
        /// </summary>
        public static HotelSearchRQ Search(string destinations, string supplierCode = "WBS", string password = Password)
        {
            return new HotelSearchRQ
            {
                TraceId = Guid.NewGuid().ToString("N"),
                EchoToken = "SEARCH",
                AgentSupplierMapping = Mapping(supplierCode, password),
                GeneralInfo = new GeneralInfo { RequestedCurrency = "EUR", ClientNationality = "GB" },
                Agent = new Agent { UserName = "agent1", PrePaymentDeadline = 2 },
                Request = new Request
                {
                    HotelCity = new HotelCity { GTCityId = "10", WebbedsSunHotelsCode = destinations },
                    StayDateRange = new StayDateRange { Start = CheckIn, End = CheckIn.AddDays(3) },
                    Rooms = new[] { new RoomStayCandidate { GuestCounts = new[] { new GuestCount { PaxCode = "10", Count = 2 } } } }
                }
            };
        }

        public static HotelSearchRS RunSearch(HotelSearchRQ request)
        {
            // HotelStays and Filter.Meals start empty because Search fills this object by ref.
            HotelSearchRS response = new HotelSearchRS { HotelStays = new List<HotelStay>(), Filter = new SearchFilter { Meals = string.Empty } };
            IHotel hotel = new WebbedsSunHotels();
            hotel.Search(request, ref response);
            return response;
        }

        /// <summary>
        /// Dates, mapping and currency match Search, so the booking fits the priced search with the
        /// same TraceId.
        /// </summary>
        public static HotelBookRQ Booking(string traceId, string roomTypeCode)
        {
            return new HotelBookRQ
            {
                TraceId = traceId,
                AgentSupplierMapping = Mapping("WBS", Password),
                GeneralInfo = new GeneralInfo { RequestedCurrency = "EUR", ClientNationality = "GB" },
                Agent = new Agent { UserName = "agent1", PrePaymentDeadline = 2 },
                StayDateRange = new StayDateRange { Start = CheckIn, End = CheckIn.AddDays(3) },
                Accommodation = new Accommodation { RoomTypeCode = roomTypeCode },
                Rooms = new[]
                {
                    new BookingRoom
                    {
                        // Two adults, matching the two guests named here and the guest count in
                        // Search.
                        TotalAdult = 2,
                        Adults = new[] { new Guest { FirstName = "Anna", LastName = "Smith", Age = 40 }, new Guest { FirstName = "John", LastName = "Smith", Age = 42 } }
                    }
                },
                EmailId = "anna.smith@example.com",
                FileBookingId = "FB-" + traceId,
                Remarks = "Late arrival"
            };
        }
    }
}
