// Stand-in for the hotel supplier's XML API (not the supplier): computes each answer from Inventory.xml and the request.
// Pre-bookings and bookings live in memory while it runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace SupplierApi
{
    public class Supplier
    {
        private readonly XElement inventory;
        private readonly string currency;
        private readonly object stateLock = new object();
        private readonly Dictionary<string, PreBooking> preBookings = new Dictionary<string, PreBooking>();
        private readonly Dictionary<string, PreBooking> bookings = new Dictionary<string, PreBooking>();
        private int lastBookingNumber = 100000;

        public Supplier(XElement inventory)
        {
            this.inventory = inventory;
            currency = (string)inventory.Attribute("Currency");
        }

        public XElement Search(IQueryCollection query)
        {
            CheckAccount(query);
            Stay stay = ReadStay(query, "numberOfRooms", "numberOfAdults", "numberOfChildren");
            string destinationId = query["destinationID"];
            string[] hotelIds = ((string)query["hotelIDs"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            IEnumerable<XElement> hotels;
            if (!string.IsNullOrEmpty(destinationId)) hotels = inventory.Elements("Destination").Where(destination => (string)destination.Attribute("Id") == destinationId).Elements("Hotel");
            else if (hotelIds.Length > 0) hotels = inventory.Descendants("Hotel").Where(hotel => hotelIds.Contains((string)hotel.Attribute("Id")));
            else throw new ArgumentException("A destinationID or hotelIDs is required.");

            return new XElement("searchresult", new XElement("hotels", hotels.Select(hotel => SearchHotel(hotel, stay)).Where(hotel => hotel != null)));
        }

        public XElement GetRoomTypes(IQueryCollection query)
        {
            CheckAccount(query);
            // The root declares the xsi and xsd prefixes, which the adapter takes off before it reads the room types.
            return new XElement("roomTypes",
                new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"), new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                inventory.Elements("RoomType").Select(roomType =>
                new XElement("roomType", new XElement("id", (string)roomType.Attribute("Id")), new XElement("name", (string)roomType.Attribute("Name")))));
        }

        public XElement PreBook(IQueryCollection query)
        {
            CheckAccount(query);
            Stay stay = ReadStay(query, "rooms", "adults", "children");
            XElement room = inventory.Descendants("Room").FirstOrDefault(candidate => (string)candidate.Attribute("Id") == query["roomId"]);
            if (room == null || !Fits(room, stay)) throw new ArgumentException("The room is unknown or does not fit the guests.");
            XElement rate = room.Elements("Rate").FirstOrDefault(candidate => (string)candidate.Attribute("Meal") == query["mealId"]);
            if (rate == null) throw new ArgumentException("The room has no such meal.");

            PreBooking preBooking = new PreBooking { Room = room, Stay = stay, Price = Price(rate, stay) };
            string code = Guid.NewGuid().ToString("N");
            lock (stateLock)
            {
                preBookings[code] = preBooking;
            }
            return new XElement("preBookResult",
                new XElement("PreBookCode", code),
                new XElement("Price", new XElement("Text", Amount(preBooking.Price))),
                new XElement("CancellationPolicies", room.Elements("Policy").Select(policy => new XElement("CancellationPolicy",
                    new XElement("Deadline", (string)policy.Attribute("Deadline")),
                    new XElement("Percentage", (string)policy.Attribute("Percentage")),
                    new XElement("Text", (string)policy.Attribute("Text"))))),
                new XElement("Notes", new XElement("Note", new XElement("Text", (string)room.Attribute("Note")))));
        }

        public XElement Book(IQueryCollection query)
        {
            CheckAccount(query);
            PreBooking preBooking;
            string bookingNumber;
            lock (stateLock)
            {
                if (!preBookings.TryGetValue((string)query["preBookCode"] ?? string.Empty, out preBooking) || preBooking.Used) throw new ArgumentException("The preBookCode is unknown or used.");
                for (int guest = 1; guest <= preBooking.Stay.Adults; guest++) CheckGuestName(query, "adultGuest" + guest);
                for (int guest = 1; guest <= preBooking.Stay.Children; guest++) CheckGuestName(query, "childrenGuest" + guest);
                preBooking.Used = true;
                lastBookingNumber++;
                bookingNumber = lastBookingNumber.ToString(CultureInfo.InvariantCulture);
                bookings[bookingNumber] = preBooking;
            }
            XElement hotel = preBooking.Room.Parent;
            return new XElement("bookResult", new XElement("booking",
                new XElement("bookingnumber", bookingNumber),
                new XElement("hotel.id", (string)hotel.Attribute("Id")),
                new XElement("hotel.address", (string)hotel.Attribute("Address")),
                new XElement("hotel.phone", (string)hotel.Attribute("Phone")),
                new XElement("roomNotes", new XElement("roomNote", new XElement("text", (string)preBooking.Room.Attribute("Note")))),
                preBooking.Room.Elements("Policy").Select(policy => new XElement("cancellationpolicies",
                    new XElement("deadline", (string)policy.Attribute("Deadline")),
                    new XElement("percentage", (string)policy.Attribute("Percentage")),
                    new XElement("text", (string)policy.Attribute("Text"))))));
        }

        public XElement CancelBooking(IQueryCollection query)
        {
            CheckAccount(query);
            PreBooking booking;
            decimal fee = 0;
            string code = "-1";
            lock (stateLock)
            {
                if (bookings.TryGetValue((string)query["bookingID"] ?? string.Empty, out booking) && !booking.Cancelled)
                {
                    fee = booking.Price * PercentageInForce(booking) / 100;
                    booking.Cancelled = true;
                    code = "1";
                }
            }
            return new XElement("result", new XElement("Code", code), new XElement("CancellationPaymentMethod", new XElement("cancellationfee", Amount(fee))));
        }

        private XElement SearchHotel(XElement hotel, Stay stay)
        {
            XElement[] roomTypes = hotel.Elements("Room").Where(room => Fits(room, stay)).GroupBy(room => (string)room.Attribute("RoomType")).Select(group =>
                new XElement("roomtype", new XElement("roomtype.ID", group.Key), new XElement("rooms", group.Select(room => new XElement("room",
                    new XElement("id", (string)room.Attribute("Id")),
                    new XElement("notes", (string)room.Attribute("Note")),
                    new XElement("meals", room.Elements("Rate").Select(rate => new XElement("meal",
                        new XElement("id", (string)rate.Attribute("Meal")),
                        new XElement("prices", new XElement("price", new XAttribute("currency", currency), Amount(Price(rate, stay))))))),
                    new XElement("cancellation_policies", room.Elements("Policy").Select(policy => new XElement("cancellation_policy",
                        new XElement("deadline", (string)policy.Attribute("Deadline")),
                        new XElement("percentage", (string)policy.Attribute("Percentage")))))))))).ToArray();
            return roomTypes.Length == 0 ? null : new XElement("hotel", new XElement("hotel.id", (string)hotel.Attribute("Id")), new XElement("roomtypes", roomTypes));
        }

        private void CheckAccount(IQueryCollection query)
        {
            XElement account = inventory.Element("Account");
            if ((string)query["userName"] != (string)account.Attribute("UserName") || (string)query["password"] != (string)account.Attribute("Password"))
                throw new UnauthorizedAccessException("Invalid user name or password.");
        }

        private bool Fits(XElement room, Stay stay)
        {
            XElement roomType = inventory.Elements("RoomType").First(candidate => (string)candidate.Attribute("Id") == (string)room.Attribute("RoomType"));
            return stay.Adults >= stay.Rooms && stay.Adults <= (int)roomType.Attribute("Adults") * stay.Rooms && stay.Children <= (int)roomType.Attribute("Children") * stay.Rooms;
        }

        private static decimal Price(XElement rate, Stay stay)
        {
            return decimal.Parse((string)rate.Attribute("Nightly"), CultureInfo.InvariantCulture) * (stay.CheckOut - stay.CheckIn).Days * stay.Rooms;
        }

        private static int PercentageInForce(PreBooking booking)
        {
            int percentage = 0;
            foreach (XElement policy in booking.Room.Elements("Policy"))
            {
                string deadline = (string)policy.Attribute("Deadline");
                if (deadline == string.Empty || booking.Stay.CheckIn.AddHours(-int.Parse(deadline, CultureInfo.InvariantCulture)) <= DateTime.Now) percentage = (int)policy.Attribute("Percentage");
            }
            return percentage;
        }

        private static void CheckGuestName(IQueryCollection query, string guest)
        {
            if (string.IsNullOrWhiteSpace(query[guest + "FirstName"]) || string.IsNullOrWhiteSpace(query[guest + "LastName"]))
                throw new ArgumentException("A name is missing for " + guest + ".");
        }

        private static Stay ReadStay(IQueryCollection query, string rooms, string adults, string children)
        {
            Stay stay = new Stay
            {
                CheckIn = DateTime.ParseExact((string)query["checkInDate"], "yyyy-MM-dd", CultureInfo.InvariantCulture),
                CheckOut = DateTime.ParseExact((string)query["checkOutDate"], "yyyy-MM-dd", CultureInfo.InvariantCulture),
                Rooms = int.Parse((string)query[rooms], CultureInfo.InvariantCulture),
                Adults = int.Parse((string)query[adults], CultureInfo.InvariantCulture),
                Children = int.Parse((string)query[children], CultureInfo.InvariantCulture)
            };
            if (stay.CheckIn < DateTime.Today || stay.CheckOut <= stay.CheckIn || stay.Rooms < 1 || stay.Adults < 1 || stay.Children < 0)
                throw new ArgumentException("The dates or the guests are not valid.");
            return stay;
        }

        private static string Amount(decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        private class Stay
        {
            public DateTime CheckIn { get; set; }

            public DateTime CheckOut { get; set; }

            public int Rooms { get; set; }

            public int Adults { get; set; }

            public int Children { get; set; }
        }

        private class PreBooking
        {
            public XElement Room { get; set; }

            public Stay Stay { get; set; }

            public decimal Price { get; set; }

            public bool Used { get; set; }

            public bool Cancelled { get; set; }
        }
    }
}
