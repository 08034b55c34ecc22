/*
 * Reply shape for one hotel's rooms: the hotel's details and images, then room types, each
 * carrying a price, board basis, amenities and cancellation penalties. HotelProperty.GetHotelData
 * fills the hotel's text fields, a single image and the amenity names. CancelPolicy builds the
 * penalty arrays.
 */
using System;

namespace HotelBookingEngine
{
    public class HotelRoomRS
    {
        public string EchoToken { get; set; }

        public string TransactionIdentifier { get; set; }

        public DateTime TimeStamp { get; set; }

        public int SourceId { get; set; }

        public string HotelCode { get; set; }

        public string HotelName { get; set; }

        public string Address { get; set; }

        public string HotelDescription { get; set; }

        public string CheckInTime { get; set; }

        public string CheckOutTime { get; set; }

        public Image[] Images { get; set; }

        public RoomsType[] RoomTypes { get; set; }
    }

    public class Image
    {
        public string Url { get; set; }
    }

    public class RoomsType
    {
        public string Status { get; set; }

        public bool CheckCNX { get; set; }

        public bool CheckRatesMandatory { get; set; }

        public decimal TotalPrice { get; set; }

        public string AdditionalDetails { get; set; }

        public string RoomType { get; set; }

        public string FilterMealType { get; set; }

        public string BoardBasis { get; set; }

        public string RoomTypeCode { get; set; }

        public CancelPenaltiesType CancelPolicies { get; set; }

        public string CnxPolicy { get; set; }

        public BasicAmenity RoomAmenities { get; set; }

        public string OtherFacilities { get; set; }
    }

    public class BasicAmenity
    {
        /// <summary>
        /// Names as split and trimmed by HotelProperty.GetHotelData.
        /// </summary>
        public string[] Amenities { get; set; }
    }

    public class CancelPenaltiesType
    {
        public CancelPenaltyType[] CancelPenalties { get; set; }
    }

    /// <summary>
    /// A charge window. CancelPolicy sets Start no earlier than the moment it runs and sets End to
    /// the end date it is given.
    /// </summary>
    public class CancelPenaltyType
    {
        public AmountPercentType AmountPercent { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }

    /// <summary>
    /// Carries both a percent and an amount, with BasisType naming the basis. The default policy
    /// sets PercentOfStayExclTaxes with Percent 100 and leaves Amount at 0.
    /// </summary>
    public class AmountPercentType
    {
        public AmountPercentTypeBasisType BasisType { get; set; }

        public int Percent { get; set; }

        public decimal Amount { get; set; }
    }

    public enum AmountPercentTypeBasisType
    {
        PercentOfStayExclTaxes,
        FixedValue
    }
}
