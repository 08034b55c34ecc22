/*
 * Defines the contract an adapter meets: Search fills a response the caller created, through ref,
 * and the other operations return text that Program prints.
 */
namespace HotelBookingEngine
{
    public interface IHotel
    {
        void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response);

        string Price(HotelSearchRQ pSearchRequest, string HotelId);

        string CheckRates(CheckRatesRQ CheckRatesRequest);

        string Book(HotelBookRQ BookRequest);

        string CancelBookingRQRS(HotelCancelRQRS CancelRequest);
    }
}
