/*
 * Copies mapped hotel details from the first table of a static-data DataSet into search and price
 * responses. A row is found with a DataTable.Select filter on HotelSource and the supplier's
 * HotelCode. When no row matches, the response is left exactly as it was. GetCommonHotelInfo also
 * rewrites the hotel code so it carries the mapped GTHotelId in front.
 */
using System;
using System.Data;
using System.Linq;

namespace HotelBookingEngine
{
    public static class HotelProperty
    {
        /// <summary>
        /// Fills a searched hotel from its mapped row of that source; its code becomes "GTHotelId|supplier hotel code"
        /// </summary>
        public static void GetCommonHotelInfo(DataSet dsHotelData, string source, ref HotelSearchRS response, ref HotelStay hotel)
        {
            BasicPropertyInfoType info = hotel.BasicPropertyInfo;
            // The lookup uses the supplier's own code, so it must happen before the code is
            // rewritten below.
            DataRow dr = dsHotelData.Tables[0].Select("HotelSource='" + source + "' AND HotelCode='" + info.HotelCode + "'").FirstOrDefault();
            if (dr == null)
                return;
            // Convert.ToString turns a DBNull column into an empty string.
            info.HotelName = Convert.ToString(dr["HotelName"]);
            info.Address = new AddressType { AddressLines = new[] { Convert.ToString(dr["Address"]) } };
            info.HotelDescription = Convert.ToString(dr["Description"]);
            info.PropertyType = Convert.ToString(dr["PropertyType"]);
            info.HotelPictures = Convert.ToString(dr["HotelPicture"]);
            // With GTHotelId 1001 and code "ABC", this gives "1001|ABC". A second call on the same
            // hotel finds no row for "1001|ABC" and changes nothing.
            info.HotelCode = dr["GTHotelId"] + "|" + info.HotelCode;
        }

        /// <summary>
        /// Fills a priced hotel from its mapped row
        /// </summary>
        public static void GetHotelData(ref HotelRoomRS hotel, DataSet dsHotelData, ref BasicAmenity amenity, ref string otherFacilities)
        {
            // Casting SourceId to HotelSource makes the filter use the enum name: 45 becomes
            // "HotelsPro". An id with no name is written as its digits.
            DataRow dr = dsHotelData.Tables[0].Select("HotelSource='" + (HotelSource)hotel.SourceId + "' AND HotelCode='" + hotel.HotelCode + "'").FirstOrDefault();
            if (dr == null)
                return;
            hotel.HotelName = Convert.ToString(dr["HotelName"]);
            hotel.Address = Convert.ToString(dr["Address"]);
            hotel.HotelDescription = Convert.ToString(dr["Description"]);
            hotel.CheckInTime = Convert.ToString(dr["CheckInTime"]);
            hotel.CheckOutTime = Convert.ToString(dr["CheckOutTime"]);
            // Without a picture, Images keeps whatever value it had.
            if (dr["HotelPicture"] != DBNull.Value)
                hotel.Images = new[] { new Image { Url = Convert.ToString(dr["HotelPicture"]) } };
            // Facilities are returned through the ref parameter rather than set on the hotel.
            otherFacilities = Convert.ToString(dr["Facilities"]);
        }

        public static void GetCityInfo(ref HotelRoomRS hotel, HotelCity city)
        {
            hotel.CityName = city.CityName;
        }
    }
}
