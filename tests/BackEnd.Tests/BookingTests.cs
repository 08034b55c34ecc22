using System;
using System.IO;
using System.Linq;
using Core;
using HotelBookingEngine;
using HotelSources;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("Supplier")]
    public class BookingTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own
        /// WebbedsSunHotels.
        /// </summary>
        private readonly IHotel hotel = new WebbedsSunHotels();

        /// <summary>
        /// Single throws when no room, or more than one room, matches both the name and the meal,
        /// so a change in inventory fails the test here rather than in a later call.
        /// </summary>
        private HotelBookRQ PreBook(string roomType, string mealType, out CheckRatesRS checkRates)
        {
            HotelSearchRQ search = Requests.Search("101");
            // The search runs before Price with the same request, so the room list is priced under
            // the TraceId that the booking later reuses.
            Requests.RunSearch(search);
            HotelRoomRS rooms = Common.Deserialize<HotelRoomRS>(hotel.Price(search, "1001|9001"));
            RoomsType room = rooms.RoomTypes.Single(candidate => candidate.RoomType == roomType && candidate.FilterMealType == mealType);
            HotelBookRQ booking = Requests.Booking(search.TraceId, room.RoomTypeCode);
            checkRates = Common.Deserialize<CheckRatesRS>(hotel.CheckRates(booking));
            return booking;
        }

        [Fact]
        public void CheckRatesPreBooksTheRoomAndUpdatesTheSavedRoomList()
        {
            CheckRatesRS checkRates;
            HotelBookRQ booking = PreBook("Double Room", "BED AND BREAKFAST", out checkRates);

            Assert.Equal("Success", checkRates.Status);
            Assert.Equal("286.50", checkRates.TotalAmount);
            Assert.StartsWith("Sea view on request.<br/>", checkRates.ImportantInfo);
            Assert.Contains("50% of the stay is charged from 72 hours before arrival.", checkRates.ImportantInfo);
            // With CheckIn at midnight, the expected starts are CheckIn minus 5 days (−72 h −2 d)
            // and CheckIn minus 3 days (−24 h −2 d).
            DateTime[] starts = { Requests.CheckIn.AddHours(-72).AddDays(-2), Requests.CheckIn.AddHours(-24).AddDays(-2) };
            Assert.Equal(starts, checkRates.CancelPolicies.CancelPenalties.Select(penalty => penalty.Start));
            // Each penalty carries the full 286.50 room price, not half of it.
            Assert.All(checkRates.CancelPolicies.CancelPenalties, penalty => Assert.Equal(286.50m, penalty.AmountPercent.Amount));
            // CheckRates is expected to rewrite the saved room list, which is read back here under
            // the exact key "Rooms/ParseRS_<TraceId>_WebbedSunHotel" and must show the same
            // penalty starts.
            HotelRoomRS saved = Common.Deserialize<HotelRoomRS>(Audit.FetchHotelXml("Rooms/ParseRS_" + booking.TraceId + "_WebbedSunHotel", string.Empty));
            Assert.Equal(starts, saved.RoomTypes.Single(room => room.RoomTypeCode == booking.Accommodation.RoomTypeCode).CancelPolicies.CancelPenalties.Select(penalty => penalty.Start));
        }

        [Fact]
        public void BookConfirmsThePreBookedRoomAndKeepsItsLogs()
        {
            CheckRatesRS checkRates;
            HotelBookRQ booking = PreBook("Double Room", "BED AND BREAKFAST", out checkRates);

            HotelBookRS booked = Common.Deserialize<HotelBookRS>(hotel.Book(booking));

            Assert.Equal("Success", booked.Status);
            Assert.False(string.IsNullOrEmpty(booked.SupplierRef));
            Assert.Equal("Passeig Maritim 12, 07014 Palma", booked.HotelAddress.AddressLines.Single());
            Assert.Equal("+34 971 100 001", booked.PhoneNo);
            Assert.StartsWith("Sea view on request.<br/>50% of the stay", booked.ImportantInfo);
            Assert.Equal(2, booked.CancelPolicies.CancelPenalties.Length);
            // FileBookingId is "FB-" plus the TraceId, so each test writes to its own log folder.
            string folder = Path.Combine(AppContext.BaseDirectory, "Logs", "Bookings", booking.FileBookingId);
            Assert.True(File.Exists(Path.Combine(folder, "BookingDetail.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "Booking", "RS_" + booking.TraceId + ".xml")));
        }

        [Fact]
        public void CancelConfirmsWithTheSupplierChargeOnceOnly()
        {
            CheckRatesRS checkRates;
            // Family Room with ROOM ONLY is the room that RoomListTests shows as Non Refundable,
            // so the cancel is expected to carry a charge.
            HotelBookRQ booking = PreBook("Family Room", "ROOM ONLY", out checkRates);
            HotelBookRS booked = Common.Deserialize<HotelBookRS>(hotel.Book(booking));
            HotelCancelRQRS cancel = new HotelCancelRQRS { TraceId = booking.TraceId, AgentSupplierMapping = booking.AgentSupplierMapping, FileBookingId = booking.FileBookingId, SupplierRef = booked.SupplierRef };

            HotelCancelRQRS cancelled = Common.Deserialize<HotelCancelRQRS>(hotel.CancelBookingRQRS(cancel));
            // The second cancel of the same SupplierRef must fail, so the 330.00 charge is
            // confirmed only once.
            HotelCancelRQRS again = Common.Deserialize<HotelCancelRQRS>(hotel.CancelBookingRQRS(cancel));

            Assert.Equal("Confirmed", cancelled.CancelStatus);
            Assert.Equal("330.00", cancelled.CancellationCharge);
            Assert.Equal("Fail", again.CancelStatus);
        }

        [Fact]
        public void CancelOfUnknownBookingFails()
        {
            // A fresh TraceId and SupplierRef "999" refer to no saved search and no booking.
            HotelCancelRQRS cancel = new HotelCancelRQRS { TraceId = Guid.NewGuid().ToString("N"), AgentSupplierMapping = Requests.Mapping("WBS", Requests.Password), FileBookingId = "FB-unknown", SupplierRef = "999" };

            HotelCancelRQRS cancelled = Common.Deserialize<HotelCancelRQRS>(hotel.CancelBookingRQRS(cancel));

            Assert.Equal("Fail", cancelled.CancelStatus);
        }
    }
}
