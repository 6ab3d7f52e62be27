/*
 * Reads HotelStaticData.xml from the program's base directory and returns the rows of one table
 * that match one property. Each query reloads the whole file and copies the matching rows into a
 * clone of the table. The result is a new DataSet holding only that table, so callers read
 * Tables[0]. The property used by a query must be set before calling it.
 */
using System;
using System.Data;
using System.IO;

namespace HotelBookingEngine
{
    /// <summary>
    /// Reads the static hotel data file (HotelStaticData.xml beside the program)
    /// </summary>
    public class HotelStaticData
    {
        public string GTHotelId { get; set; }
        public string CountryCode { get; set; }
        /// <summary>
        /// Written into the filter by enum name, e.g. HotelSource='HotelsPro'.
        /// </summary>
        public HotelSource HotelSource { get; set; }

        /// <summary>Mapped hotels of CountryCode</summary>
        public DataSet GetHotelDetail()
        {
            return SelectRows("MappedHotels", "CountryCode='" + CountryCode + "'");
        }

        /// <summary>Mapped hotel rows of GTHotelId</summary>
        public DataSet GetHotelDetailByGTHotelId()
        {
            return SelectRows("MappedHotels", "GTHotelId='" + GTHotelId + "'");
        }

        /// <summary>Unmapped hotels of HotelSource</summary>
        public DataSet GetTempHotelList()
        {
            return SelectRows("TempHotels", "HotelSource='" + HotelSource + "'");
        }

        private static DataSet SelectRows(string tableName, string filter)
        {
            DataSet staticData = new DataSet();
            staticData.ReadXml(Path.Combine(AppContext.BaseDirectory, "HotelStaticData.xml"));
            // Clone copies the columns but no rows; a table name missing from the file makes
            // Tables[tableName] null and throws here.
            DataTable table = staticData.Tables[tableName].Clone();
            // When nothing matches, the loop copies no rows and the result is an empty table, not
            // null.
            foreach (DataRow row in staticData.Tables[tableName].Select(filter))
                table.ImportRow(row);
            DataSet result = new DataSet();
            result.Tables.Add(table);
            return result;
        }
    }
}
