/*
 * Command-line driver. It reads the request file named by the second argument, deserializes it
 * into the type the command needs, runs that one operation on the supplier adapter and prints the
 * result. It returns 0 after printing. It returns 1, with the usage text, for a missing argument,
 * a missing file, an unknown command or a price call without a hotel id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core;
using HotelBookingEngine;

namespace HotelSources
{
    public class Program
    {
        private const string Usage = "Usage: BackEnd <search|price|checkrates|book|cancel> <request.xml> [hotelId]";

        public static int Main(string[] args)
        {
            if (args.Length < 2 || !File.Exists(args[1]))
            {
                Console.WriteLine(Usage);
                return 1;
            }
            string requestXml = File.ReadAllText(args[1]);
            IHotel hotel = new WebbedsSunHotels();
            // Lower-casing makes commands case-insensitive, so SEARCH also works.
            switch (args[0].ToLower())
            {
                case "search":
                    // Search fills the response through ref, so the response starts with an empty
                    // list and an empty meal filter.
                    HotelSearchRS response = new HotelSearchRS { HotelStays = new List<HotelStay>(), Filter = new SearchFilter { Meals = string.Empty } };
                    hotel.Search(Common.Deserialize<HotelSearchRQ>(requestXml), ref response);
                    Console.WriteLine(Common.Serialize(response));
                    return 0;
                case "price":
                    if (args.Length < 3) break;
                    Console.WriteLine(hotel.Price(Common.Deserialize<HotelSearchRQ>(requestXml), args[2]));
                    return 0;
                case "checkrates":
                    Console.WriteLine(hotel.CheckRates(Common.Deserialize<CheckRatesRQ>(requestXml)));
                    return 0;
                case "book":
                    Console.WriteLine(hotel.Book(Common.Deserialize<HotelBookRQ>(requestXml)));
                    return 0;
                case "cancel":
                    Console.WriteLine(hotel.CancelBookingRQRS(Common.Deserialize<HotelCancelRQRS>(requestXml)));
                    return 0;
            }
            Console.WriteLine(Usage);
            return 1;
        }
    }
}
