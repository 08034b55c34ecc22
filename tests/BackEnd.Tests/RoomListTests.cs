/*
 * Tests of WebbedsSunHotels.Price along its two paths. The first test prices a hotel after a saved
 * search and checks names, prices, the encoded room code and the penalties. The second test gives
 * a request with EchoToken "PRICE" and no prior search, so Price must search the hotel itself.
 */
using System.Linq;
using Core;
using HotelBookingEngine;
using HotelSources;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("Supplier")]
    public class RoomListTests
    {
        [Fact]
        public void RoomListAfterSearchGivesNamesPricesAndPenalties()
        {
            HotelSearchRQ request = Requests.Search("101");
            Requests.RunSearch(request);
            IHotel hotel = new WebbedsSunHotels();

            HotelRoomRS rooms = Common.Deserialize<HotelRoomRS>(hotel.Price(request, "1001|9001"));

            Assert.Equal("Hotel Sol de Palma", rooms.HotelName);
            Assert.Equal("11:00", rooms.CheckOutTime);
            Assert.Equal(4, rooms.RoomTypes.Length);
            RoomsType bedAndBreakfast = rooms.RoomTypes.Single(room => room.FilterMealType == "BED AND BREAKFAST");
            Assert.Equal("Double Room", bedAndBreakfast.RoomType);
            Assert.Equal(286.50m, bedAndBreakfast.TotalPrice);
            // RoomTypeCode is a list split by "|". Its fifth field decodes to price, currency and
            // a date: for example "286.50|EUR|" followed by CheckIn − 72 hours in yyyy-MM-dd,
            // which is three days before check-in.
            Assert.StartsWith("90011|3|286.50|0|", bedAndBreakfast.RoomTypeCode);
            Assert.Equal("286.50|EUR|" + Requests.CheckIn.AddHours(-72).ToString("yyyy-MM-dd"), EncryptDecryptData.Decode(bedAndBreakfast.RoomTypeCode.Split('|')[4]));
            Assert.Equal("Sea view on request.", bedAndBreakfast.AdditionalDetails);
            Assert.Equal("Refundable", bedAndBreakfast.CnxPolicy);
            // The starts are CheckIn − 5 days and CheckIn − 3 days, the same values that
            // BookingTests expects after CheckRates.
            Assert.Equal(new[] { Requests.CheckIn.AddHours(-72).AddDays(-2), Requests.CheckIn.AddHours(-24).AddDays(-2) }, bedAndBreakfast.CancelPolicies.CancelPenalties.Select(penalty => penalty.Start));
            Assert.All(bedAndBreakfast.CancelPolicies.CancelPenalties, penalty => Assert.Equal(286.50m, penalty.AmountPercent.Amount));
            RoomsType nonRefundable = rooms.RoomTypes.Single(room => room.RoomType == "Family Room" && room.FilterMealType == "ROOM ONLY");
            Assert.Equal("Non Refundable", nonRefundable.CnxPolicy);
            // The single non-refundable penalty ends at the check-out date, CheckIn + 3 days.
            Assert.Equal(Requests.CheckIn.AddDays(3), nonRefundable.CancelPolicies.CancelPenalties.Single().End);
        }

        [Fact]
        public void RoomListWithoutSavedSearchSearchesTheHotelItself()
        {
            HotelSearchRQ request = Requests.Search("101");
            // The fresh TraceId from Requests.Search has no saved search, so EchoToken and
            // HotelRef give Price all it needs to ask the supplier.
            request.EchoToken = "PRICE";
            request.Request.HotelRef = new HotelRef { HotelId = "0|9003" };
            IHotel hotel = new WebbedsSunHotels();

            HotelRoomRS rooms = Common.Deserialize<HotelRoomRS>(hotel.Price(request, "0|9003"));

            Assert.Equal("Casa Vella", rooms.HotelName);
            Assert.Equal("16:00", rooms.CheckInTime);
            Assert.Equal("10:30", rooms.CheckOutTime);
            // The first 17 characters cover the fields "90032", "1", "180.00" and "0" with their
            // separators, and the comparison leaves out the encoded tail.
            Assert.Equal("90032|1|180.00|0|", rooms.RoomTypes.Single().RoomTypeCode.Substring(0, 17));
        }
    }
}
