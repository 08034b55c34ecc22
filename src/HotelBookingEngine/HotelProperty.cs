/*
 * Copies static hotel details from data rows onto supplier results. GetCommonHotelInfo_V1 enriches
 * one search HotelStay from a dictionary keyed by the supplier's hotel code. GetHotelData fills a
 * room reply and its amenities from the first row of a static data set, such as the ones
 * HotelStaticData returns. The named columns must exist, and DBNull values become empty strings
 * through Convert.ToString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace HotelBookingEngine
{
    public static class HotelProperty
    {
        public static void GetCommonHotelInfo_V1(Dictionary<string, DataRow> hotels, ref HotelSearchRS response, ref HotelStay hotel, string supplierKey)
        {
            DataRow row;
            if (!hotels.TryGetValue(hotel.BasicPropertyInfo.HotelCode, out row)) return;

            // The combined code holds both ids: GTHotelId 55 and supplier code H1 give "55|H1". A
            // hotel with no matching row keeps its supplier values.
            hotel.BasicPropertyInfo.HotelCode = Convert.ToString(row["GTHotelId"]) + "|" + hotel.BasicPropertyInfo.HotelCode;
            hotel.BasicPropertyInfo.HotelName = Convert.ToString(row["HotelName"]);
            hotel.BasicPropertyInfo.Address = new AddressType { AddressLines = new string[] { Convert.ToString(row["Address"]) } };
            hotel.BasicPropertyInfo.HotelDescription = Convert.ToString(row["Description"]);
            hotel.BasicPropertyInfo.HotelPictures = Convert.ToString(row["HotelPicture"]);
        }

        public static void GetHotelData(ref HotelRoomRS hotelRoom, DataSet hotelData, ref BasicAmenity amenity, ref string otherAmenities)
        {
            if (hotelData.Tables.Count == 0 || hotelData.Tables[0].Rows.Count == 0) return;

            DataRow row = hotelData.Tables[0].Rows[0];
            hotelRoom.HotelName = Convert.ToString(row["HotelName"]);
            hotelRoom.Address = Convert.ToString(row["Address"]);
            hotelRoom.HotelDescription = Convert.ToString(row["Description"]);
            hotelRoom.CheckInTime = Convert.ToString(row["CheckInTime"]);
            hotelRoom.CheckOutTime = Convert.ToString(row["CheckOutTime"]);
            hotelRoom.Images = new Image[] { new Image { Url = Convert.ToString(row["HotelPicture"]) } };
            // For example, "Pool, Wi-Fi,,Gym" becomes Pool, Wi-Fi and Gym, because empty pieces
            // are dropped and the rest are trimmed.
            amenity.Amenities = Convert.ToString(row["Amenities"]).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(name => name.Trim()).ToArray();
            otherAmenities = Convert.ToString(row["OtherFacilities"]);
        }
    }
}
