/*
 * Request and reply shapes for hotel search. HotelSearchRQ carries the trace id, supplier logins,
 * agent, nationality and currency, plus a Request that names a city or hotel, the dates, the rooms
 * and a meal type. HotelSearchRS collects HotelStay results and a meal filter. The rate-check,
 * booking and cancel requests reuse the same Agent and AgentSupplierMapping types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    /// <summary>
    /// HotelStaticData.GetTempHotelList matches this member's name as text against TempHotel rows,
    /// so renaming it changes which rows match.
    /// </summary>
    public enum HotelSource
    {
        WebbedSunHotel
    }

    public class HotelSearchRQ
    {
        public string TraceId { get; set; }

        public string EchoToken { get; set; }

        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }

        public GeneralInfo GeneralInfo { get; set; }

        public Agent Agent { get; set; }

        public Request Request { get; set; }

        /// <summary>
        /// Excluded from XML, so a request file never fills it; it must be set in code.
        /// </summary>
        [XmlIgnore]
        public DataSet dsHotelData { get; set; }
    }

    public class Request
    {
        public HotelCity HotelCity { get; set; }

        public HotelRef HotelRef { get; set; }

        public StayDateRange StayDateRange { get; set; }

        public RoomStayCandidate[] Rooms { get; set; }

        public string MealType { get; set; }
    }

    public class HotelCity
    {
        public string GTCityId { get; set; }

        public string WebbedsSunHotelsCode { get; set; }

        public string WebbedsSunHotelsHC { get; set; }
    }

    public class HotelRef
    {
        public string HotelId { get; set; }
    }

    public class RoomStayCandidate
    {
        public GuestCount[] GuestCounts { get; set; }
    }

    public class GuestCount
    {
        public string PaxCode { get; set; }

        public int Count { get; set; }

        /// <summary>
        /// Text here, while Guest.Age is an int.
        /// </summary>
        public string Age { get; set; }
    }

    public class StayDateRange
    {
        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }

    public class GeneralInfo
    {
        public string RequestedCurrency { get; set; }

        public string ClientNationality { get; set; }
    }

    public class Agent
    {
        public string UserName { get; set; }

        /// <summary>
        /// CancelPolicy subtracts these days from a supplier deadline, so a value of 3 moves the
        /// deadline 3 days earlier.
        /// </summary>
        public int PrePaymentDeadline { get; set; }
    }

    public class AgentSupplierMapping
    {
        public string SupplierCode { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }

    public class HotelSearchRS
    {
        /// <summary>
        /// Program creates this list, and an empty Meals filter, before it calls Search.
        /// </summary>
        public List<HotelStay> HotelStays { get; set; }

        public SearchFilter Filter { get; set; }
    }

    public class SearchFilter
    {
        public string Meals { get; set; }
    }

    public class HotelStay
    {
        public int SourceId { get; set; }

        public BasicPropertyInfoType BasicPropertyInfo { get; set; }

        public decimal TotalAmount { get; set; }
    }

    public class BasicPropertyInfoType
    {
        /// <summary>
        /// HotelProperty.GetCommonHotelInfo_V1 rewrites this to "&lt;GTHotelId&gt;|&lt;supplier
        /// code&gt;" when the static data holds the hotel.
        /// </summary>
        public string HotelCode { get; set; }

        public string HotelName { get; set; }

        public AddressType Address { get; set; }

        public string HotelDescription { get; set; }

        public string HotelPictures { get; set; }

        public string Meals { get; set; }

        public string BedType { get; set; }

        public string CnxPolicy { get; set; }
    }

    public class AddressType
    {
        public string[] AddressLines { get; set; }
    }
}
