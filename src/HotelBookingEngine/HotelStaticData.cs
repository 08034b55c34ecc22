/*
 * Filters the static hotel XML file into one-table data sets; the file's path comes from the
 * HotelStaticData app setting under the base directory. Each public getter picks the table, the
 * column and which of its own properties to match.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;

namespace HotelBookingEngine
{
    public class HotelStaticData
    {
        public string GTCityId { get; set; }

        public string GTHotelId { get; set; }

        public HotelSource HotelSource { get; set; }

        public DataSet GetHotelDetailCityWise()
        {
            return SelectRows("HotelDetail", "GTCityId", GTCityId);
        }

        public DataSet GetHotelDetailByGTHotelId()
        {
            return SelectRows("HotelDetail", "GTHotelId", GTHotelId);
        }

        public DataSet GetTempHotelList()
        {
            return SelectRows("TempHotel", "HotelSource", HotelSource.ToString());
        }

        private static DataSet SelectRows(string tableName, string columnName, string value)
        {
            DataSet staticData = new DataSet();
            staticData.ReadXml(Path.Combine(AppContext.BaseDirectory, ConfigurationManager.AppSettings["HotelStaticData"]));
            // The file is read again on every call. Cloning copies the columns, so the result
            // keeps the schema even when no row matches, and callers such as GetHotelData then see
            // a row count of zero. Matching is exact and case-sensitive.
            DataTable rows = staticData.Tables[tableName].Clone();
            foreach (DataRow row in staticData.Tables[tableName].Rows)
            {
                if (Convert.ToString(row[columnName]) == value) rows.ImportRow(row);
            }
            DataSet result = new DataSet();
            result.Tables.Add(rows);
            return result;
        }
    }
}
