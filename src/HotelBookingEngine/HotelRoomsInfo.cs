/*
 * Joins room texts with ", ", so an empty list gives an empty string.
 */
using System.Collections.Generic;

namespace HotelBookingEngine
{
    public static class HotelRoomsInfo
    {
        public static string GetHotelRoomInfo(List<string> rooms)
        {
            return string.Join(", ", rooms);
        }
    }
}
