/*
 * Tests of WebbedsSunHotels.Search through Requests.RunSearch. They check which hotel codes come
 * back for one or several destinations. They also check that a meal filter on an earlier TraceId
 * is answered from the saved response. Failures are checked by the lines they add to today's audit
 * log file under Logs/Audit.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HotelBookingEngine;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("Supplier")]
    public class SearchTests
    {
        /// <summary>
        /// Returns today's audit log, or an empty string before the file exists; the file grows
        /// across tests and runs, so callers count matches rather than expect a fixed text.
        /// </summary>
        private static string AuditLog()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Logs", "Audit", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        [Fact]
        public void SearchWithoutSupplierMappingLogsCredentialsNotFound()
        {
            // Counted before the call, because earlier tests may already have logged the same
            // message.
            int before = Regex.Matches(AuditLog(), "Credentials Not Found").Count;

            // Mapping has only the "OTHER" code and no "WBS" entry, so this supplier finds no
            // credentials.
            HotelSearchRS response = Requests.RunSearch(Requests.Search("101", supplierCode: "OTHER"));

            Assert.Empty(response.HotelStays);
            Assert.Equal(before + 1, Regex.Matches(AuditLog(), "Credentials Not Found").Count);
        }

        [Fact]
        public void SearchOfOneDestinationGivesItsMappedAndTemporaryHotels()
        {
            HotelSearchRS response = Requests.RunSearch(Requests.Search("101"));

            // The codes are sorted before the comparison, so the order in which the supplier lists
            // its hotels does not matter.
            Assert.Equal(new[] { "0|9003", "1001|9001", "1002|9002" }, response.HotelStays.Select(stay => stay.BasicPropertyInfo.HotelCode).OrderBy(code => code));
            HotelStay sol = response.HotelStays.Single(stay => stay.BasicPropertyInfo.HotelCode == "1001|9001");
            Assert.Equal("Hotel Sol de Palma", sol.BasicPropertyInfo.HotelName);
            Assert.Equal(240.00m, sol.TotalAmount);
            Assert.Equal("ROOM ONLY,BED AND BREAKFAST,HALF BOARD", sol.BasicPropertyInfo.Meals);
            Assert.Equal("ROOM ONLY", sol.BasicPropertyInfo.BedType);
            Assert.Equal("Refundable", sol.BasicPropertyInfo.CnxPolicy);
            Assert.Equal("Casa Vella", response.HotelStays.Single(stay => stay.BasicPropertyInfo.HotelCode == "0|9003").BasicPropertyInfo.HotelName);
            Assert.Equal("ROOM ONLY,BED AND BREAKFAST,HALF BOARD", response.Filter.Meals);
        }

        [Fact]
        public void SearchOfSeveralDestinationsGivesTheHotelsOfEachOnce()
        {
            HotelSearchRS response = Requests.RunSearch(Requests.Search("101,102"));

            // Destinations are comma separated; the three hotels of "101" plus "1101|9101" each
            // appear once.
            Assert.Equal(new[] { "0|9003", "1001|9001", "1002|9002", "1101|9101" }, response.HotelStays.Select(stay => stay.BasicPropertyInfo.HotelCode).OrderBy(code => code));
        }

        [Fact]
        public void MealFilterReadsTheSavedResponseAndKeepsHotelsWithThatMeal()
        {
            HotelSearchRQ request = Requests.Search("101");
            Requests.RunSearch(request);

            // A wrong password shows that the supplier is not asked again.
            HotelSearchRQ filter = Requests.Search("101", password: "wrong");
            // Reusing the TraceId points the filter at the saved response. The mixed-case "Bed And
            // Breakfast" must still match the upper-case meal names.
            filter.TraceId = request.TraceId;
            filter.Request.MealType = "Bed And Breakfast";
            HotelSearchRS response = Requests.RunSearch(filter);

            Assert.Equal(new[] { "1001|9001", "1002|9002" }, response.HotelStays.Select(stay => stay.BasicPropertyInfo.HotelCode).OrderBy(code => code));
            // The filtered stay shows 286.50, the bed-and-breakfast price, where the unfiltered
            // search gave 240.00.
            Assert.Equal(286.50m, response.HotelStays.Single(stay => stay.BasicPropertyInfo.HotelCode == "1001|9001").TotalAmount);
            Assert.Equal("BED AND BREAKFAST", response.Filter.Meals);
        }

        [Fact]
        public void SearchWithWrongPasswordGivesNoHotelsAndLogsTheSupplierFailure()
        {
            HotelSearchRQ request = Requests.Search("101", password: "wrong");

            HotelSearchRS response = Requests.RunSearch(request);

            Assert.Empty(response.HotelStays);
            // The TraceId is a GUID in "N" form, which has only hex digits and so no regex
            // metacharacters; the pipes are escaped, and the text must match the log exactly,
            // spelling included.
            Assert.Matches(request.TraceId + @" \| Search \| WebbedsSunHotels \| Fail \| supplier interation failed", AuditLog());
        }
    }
}
