/*
 * Request and reply shapes for checking rates, booking and cancelling, kept as plain classes with
 * public setters so Program can build them with Common.Deserialize. HotelBookRQ extends
 * CheckRatesRQ, so a booking request carries the same trace id, supplier logins, agent, stay and
 * rooms, plus its email, file id and remarks. HotelCancelRQRS holds both the cancel inputs and the
 * cancel result fields in one object.
 */
using System.Collections.Generic;

namespace HotelBookingEngine
{
    public enum HotelBookingStatus
    {
        Success,
        Fail
    }

    public enum StatusCode
    {
        Confirmed,
        Fail
    }

    public class CheckRatesRQ
    {
        public string TraceId { get; set; }

        /// <summary>
        /// Credentials.getCredentials searches this list by exact SupplierCode to pick the supplier
        /// login.
        /// </summary>
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }

        public GeneralInfo GeneralInfo { get; set; }

        public Agent Agent { get; set; }

        public StayDateRange StayDateRange { get; set; }

        public Accommodation Accommodation { get; set; }

        public BookingRoom[] Rooms { get; set; }
    }

    public class Accommodation
    {
        public string RoomTypeCode { get; set; }
    }

    /// <summary>
    /// The counts sit beside the guest arrays, and nothing here keeps TotalAdult equal to
    /// Adults.Length.
    /// </summary>
    public class BookingRoom
    {
        public int TotalAdult { get; set; }

        public int TotalChild { get; set; }

        public Guest[] Adults { get; set; }

        public Guest[] Childs { get; set; }
    }

    public class Guest
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public int Age { get; set; }
    }

    public class CheckRatesRS
    {
        public string TraceId { get; set; }

        public string Status { get; set; }

        public string ImportantInfo { get; set; }

        public string TotalAmount { get; set; }

        /// <summary>
        /// Penalty windows of the same shape that CancelPolicy builds and labels.
        /// </summary>
        public CancelPenaltiesType CancelPolicies { get; set; }
    }

    public class HotelBookRQ : CheckRatesRQ
    {
        public string EmailId { get; set; }

        public string FileBookingId { get; set; }

        public string Remarks { get; set; }
    }

    public class HotelBookRS
    {
        public string Status { get; set; }

        public string FileBookingId { get; set; }

        public string SupplierRef { get; set; }

        public string ImportantInfo { get; set; }

        public AddressType HotelAddress { get; set; }

        public string PhoneNo { get; set; }

        public CancelPenaltiesType CancelPolicies { get; set; }
    }

    public class HotelCancelRQRS
    {
        public string TraceId { get; set; }

        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }

        public string FileBookingId { get; set; }

        public string SupplierRef { get; set; }

        public string CancelId { get; set; }

        public string CancelStatus { get; set; }

        public string CancellationCharge { get; set; }
    }
}
