using System;
using Core;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using HotelBookingEngine;
using System.Linq;
using Newtonsoft.Json.Converters;

namespace HotelSources
{
    public partial class HotelsPro : IHotel
    {
        /// <summary>
        /// Adds one HotelStay per supplier hotel that has a known name and a priced product passing
        /// the meal filter. SupplierCount grows by every result, while ParseCount grows only by the
        /// hotels added.
        /// </summary>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref int SupplierCount, ref int ParseCount)
        {
            try
            {
                DataSet dsTempHotelList = new DataSet();
                dynamic objSearchRS = JsonConvert.DeserializeObject(searchRS);
                var results = objSearchRS["results"];
                if (results != null)
                {
                    List<string> hotelIds = new List<string>();
                    // Static hotel data for the country is loaded once and kept on _searchRequest
                    // for later calls.
                    if (_searchRequest.dsHotelData == null)
                    {
                        HotelStaticData objHsd = new HotelStaticData();
                        objHsd.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                        _searchRequest.dsHotelData = objHsd.GetHotelDetail();
                    }
                    SupplierCount = SupplierCount + results.Count;
                    foreach (var item in results)
                    {
                        var products = item["products"];
                        HotelStay hotel = new HotelStay();
                        hotel.SourceId = (int)HotelSource.HotelsPro;
                        hotel.BasicPropertyInfo = new BasicPropertyInfoType();
                        hotel.BasicPropertyInfo.HotelCode = item["hotel_code"];
                        HotelProperty.GetCommonHotelInfo(_searchRequest.dsHotelData, "HotelsPro", ref response, ref hotel);
                        if (string.IsNullOrEmpty(hotel.BasicPropertyInfo.HotelName))
                        {
                            // The temp hotel list is fetched only when a hotel lacks static data,
                            // and it is reused while it holds rows.
                            if (dsTempHotelList == null || dsTempHotelList.Tables.Count == 0 || dsTempHotelList.Tables[0].Rows.Count == 0)
                            {
                                HotelStaticData objHsd = new HotelStaticData();
                                objHsd.HotelSource = HotelSource.HotelsPro;
                                dsTempHotelList = objHsd.GetTempHotelList();
                            }
                            try
                            {
                                // FirstOrDefault leaves dRow null when no row matches, so a
                                // missing code does not throw here.
                                DataRow dRow = dsTempHotelList.Tables[0].Select("HotelCode='" + hotel.BasicPropertyInfo.HotelCode + "'").FirstOrDefault();
                                if (dRow != null)
                                {
                                    hotel.BasicPropertyInfo.HotelName = Convert.ToString(dRow["HotelName"]);
                                    if (dRow["Address"] != DBNull.Value)
                                    {
                                        hotel.BasicPropertyInfo.Address = new AddressType();
                                        hotel.BasicPropertyInfo.Address.AddressLines = new string[1];
                                        hotel.BasicPropertyInfo.Address.AddressLines[0] = Convert.ToString(dRow["Address"]);
                                    }
                                    if (dRow["Description"] != DBNull.Value)
                                    {
                                        hotel.BasicPropertyInfo.HotelDescription = Convert.ToString(dRow["Description"]);
                                    }
                                    if (dRow["PropertyType"] != DBNull.Value)
                                    {
                                        hotel.BasicPropertyInfo.PropertyType = Convert.ToString(dRow["PropertyType"]);
                                    }
                                    if (dRow["HotelPicture"] != DBNull.Value)
                                    {
                                        hotel.BasicPropertyInfo.HotelPictures = Convert.ToString(dRow["HotelPicture"]);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Audit.Add(_searchRequest.TraceId, "GetSearchRS", ex.Message, ex.ToString(), "HotelsPro", false, "", "", 0, 0);
                            }
                            //when hotel iformationnot found 
                            hotel.BasicPropertyInfo.HotelCode = "0|" + item["hotel_code"];
                            // The "0|" prefix set above marks a hotel with no GT id. GetRoomRS
                            // reads the part before '|' and skips the GT lookup when it is "0".
                            if (string.IsNullOrEmpty(hotel.BasicPropertyInfo.HotelName))
                            {
                                continue;
                            }
                        }
                        string roomPrice = string.Empty, boardBasis = string.Empty;
                        decimal hotelPrice = 0;
                        foreach (var room in item["products"])
                        {
                            string mealType = MapHotelBoardBasis.GetMappedBoardBasis(this.getMealType(room["meal_type"].ToString()));
                            // With no meal filter every product counts. Otherwise the mapped meal
                            // type must appear in the comma-separated list after upper-casing.
                            if (string.IsNullOrEmpty(_searchRequest.Request.MealType) || _searchRequest.Request.MealType.ToUpper().Split(',').Contains(mealType))
                            {
                                // Only master board bases go into the response-wide meal filter,
                                // while the hotel's own Meals collects every matching type.
                                if (response.Filter.Meals == null || !response.Filter.Meals.Contains(mealType))
                                {
                                    if (MapHotelBoardBasis.IsMasterBoardBasis(mealType))
                                    {
                                        response.Filter.Meals = response.Filter.Meals + ((!string.IsNullOrEmpty(response.Filter.Meals)) ? "," : "") + mealType;
                                    }
                                }
                                if (hotel.BasicPropertyInfo.Meals == null || !hotel.BasicPropertyInfo.Meals.Contains(mealType))
                                {
                                    hotel.BasicPropertyInfo.Meals = hotel.BasicPropertyInfo.Meals + ((!string.IsNullOrEmpty(hotel.BasicPropertyInfo.Meals)) ? "," : "") + mealType;
                                }

                                // Takes the larger of minimum_selling_price and price, as in
                                // GetRoomRS.
                                if (room["minimum_selling_price"] != null && !string.IsNullOrEmpty(room["minimum_selling_price"].ToString()) && Convert.ToDecimal(room["minimum_selling_price"]) > Convert.ToDecimal(room["price"]))
                                {
                                    roomPrice = room["minimum_selling_price"].ToString();
                                }
                                else if (room["price"] != null && room["price"] != "")
                                {
                                    roomPrice = room["price"];
                                }

                                // Keeps the cheapest matching product, with 0 meaning none seen
                                // yet. For example, products at 150 and 120 leave 120 along with
                                // its meal type.
                                if (hotelPrice == 0 || hotelPrice > Convert.ToDecimal(roomPrice))
                                {
                                    boardBasis = mealType;
                                    hotelPrice = Math.Round(Convert.ToDecimal(roomPrice), 2);
                                }
                            }
                        }
                        // Hotels with no priced product that passes the meal filter are left out
                        // of the response.
                        if (hotelPrice > 0)
                        {
                            // BedType collects the board basis of the cheapest product.
                            if (hotel.BasicPropertyInfo.BedType == null || !hotel.BasicPropertyInfo.BedType.Contains(boardBasis))
                            {
                                hotel.BasicPropertyInfo.BedType = hotel.BasicPropertyInfo.BedType + ((!string.IsNullOrEmpty(hotel.BasicPropertyInfo.BedType)) ? "," : "") + boardBasis;
                            }

                            hotel.TotalAmount = hotelPrice;
                            ParseCount++;
                            response.HotelStays.Add(hotel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error stops the remaining results, but hotels already added stay in the
                // response.
                Audit.Add(traceid, EventType.HotelSearch.ToString(), ex.Message, ex.ToString(), "HotelsPro", false, "", "", 0, 0);
            }
        }
    }
}
