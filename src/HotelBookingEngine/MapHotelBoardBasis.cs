/*
 * Null gives empty text; otherwise " bb " gives "BB", trimmed and upper-cased in the current
 * culture.
 */
namespace HotelBookingEngine
{
    public static class MapHotelBoardBasis
    {
        public static string GetMappedBoardBasis(string boardBasis)
        {
            return (boardBasis ?? string.Empty).Trim().ToUpper();
        }
    }
}
