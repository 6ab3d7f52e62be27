/*
 * Turns a HotelsPro JSON price response into a serialized HotelRoomRS for one hotel, picked out by
 * a "staticId|supplierCode" key. Hotel details come from static hotel data first, and from the
 * temporary HotelsPro hotel list when no name was found. Each product under the matching hotel
 * becomes one RoomsType carrying its names, board basis, price, cancellation penalties and a
 * composite room type code. The method reads and updates the shared _searchRequest (request,
 * agent, dsHotelData) and uses traceid for auditing. When there are no results it returns the raw
 * input, and on any exception it returns a serialized error.
 */
using Core;
using HotelBookingEngine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace HotelSources
{
    public partial class HotelsPro : IHotel
    {
        private String GetRoomRS(String pPriceRS, string hotelId)
        {
            // Stays empty if no hotel in the results matches the code or a match is skipped for
            // having no name.
            string priceRS = string.Empty;
            try
            {

                dynamic dynObj = JsonConvert.DeserializeObject(pPriceRS);
                var responseInfo = dynObj.results;

                // Index 0 is the static hotel id, where "0" means none, and index 1 is the
                // supplier hotel code; a key without a '|' throws here and ends in the error
                // response.
                string[] hotelIdDetail = hotelId.Split('|');
                // A single instance shared by every matching hotel in the loop, so the last match
                // decides the serialized output.
                HotelRoomRS hotelInfo = new HotelRoomRS();

                BasicAmenity currentRoomAmenity = new BasicAmenity();
                string otherfacilities = string.Empty;
                hotelInfo.EchoToken = _searchRequest.EchoToken;
                hotelInfo.TransactionIdentifier = traceid;
                hotelInfo.TimeStamp = DateTime.Now;
                hotelInfo.SourceId = (int)HotelSource.HotelsPro;
                if (responseInfo != null)
                {
                    foreach (var hotel in responseInfo)
                    {
                        if (hotel.hotel_code.ToString() == hotelIdDetail[1])
                        {
                            #region Hotel Information

                            hotelInfo.HotelCode = hotel.hotel_code;
                            var staticData = new HotelStaticData();
                            if (hotelIdDetail[0] != "0")
                            {
                                staticData.GTHotelId = hotelIdDetail[0];
                                // Replaces the request-level dsHotelData, which later calls on the
                                // same _searchRequest also see; when the id is "0" the data
                                // already on the request is used.
                                _searchRequest.dsHotelData = staticData.GetHotelDetailByGTHotelId();
                            }
                            
                            // Fills hotel fields, amenities and other facilities by ref, and those
                            // amenity values are then given to every room built below.
                            if (_searchRequest.dsHotelData != null) HotelProperty.GetHotelData(ref hotelInfo, _searchRequest.dsHotelData, ref currentRoomAmenity, ref otherfacilities);
                            if (String.IsNullOrEmpty(hotelInfo.HotelName))
                            {
                                DataSet dsResult = new DataSet();
                                // dsResult is created just above and has no tables, so this branch
                                // loads the temporary hotel list for the HotelsPro source.
                                if (!(dsResult != null && dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0))
                                {
                                    staticData = new HotelStaticData();
                                    staticData.HotelSource = HotelSource.HotelsPro;
                                    dsResult = staticData.GetTempHotelList();
                                }
                                try
                                {
                                    // Single quotes are doubled to keep the filter valid, e.g.
                                    // O'Hare becomes HotelCode='O''Hare'; when no row matches, [0]
                                    // throws and the catch below logs it and moves on.
                                    DataRow dr = dsResult.Tables[0].Select("HotelCode='" + Convert.ToString(hotelInfo.HotelCode).Replace("'", "''") + "'")[0];
                                    if (dr != null)
                                    {
                                        hotelInfo.HotelName = Convert.ToString(dr["HotelName"]);
                                        if (dr["Address"] != DBNull.Value) hotelInfo.Address = Convert.ToString(dr["Address"]);
                                        if (dr["Description"] != DBNull.Value) hotelInfo.HotelDescription = Convert.ToString(dr["Description"]);
                                        if (dr["CheckInTime"] != DBNull.Value) hotelInfo.CheckInTime = Convert.ToString(dr["CheckInTime"]);
                                        if (dr["CheckOutTime"] != DBNull.Value) hotelInfo.CheckOutTime = Convert.ToString(dr["CheckOutTime"]);
                                        if (dr["HotelPicture"] != DBNull.Value)
                                        {
                                            hotelInfo.Images = new Image[1];
                                            hotelInfo.Images[0] = new Image();
                                            hotelInfo.Images[0].Url = Convert.ToString(dr["HotelPicture"]);

                                        }
                                    }
                                }
                                catch(Exception ex) {
                                    Audit.Add(_searchRequest.TraceId, "GetSearchRS", ex.Message, ex.ToString(), "HotelsPro", false, "", "", 0, 0);                                   
                                }

                                // A hotel that still has no name is skipped, and nothing is
                                // serialized for it.
                                if (String.IsNullOrEmpty(hotelInfo.HotelName))
                                {
                                    continue;
                                }
                            }                            
                            hotelInfo.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                            hotelInfo.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                            HotelProperty.GetCityInfo(ref hotelInfo, _searchRequest.Request.HotelCity);
                            #endregion

                            #region Room Detail


                            RoomsType currentRoom = new RoomsType();
                            List<RoomsType> roomTypes = new List<RoomsType>();
                            List<String> roomNames = new List<String>();
                            List<String> boardNames = new List<String>();
                            currentRoom = new RoomsType();
                            // Each supplier product (a priced combination of rooms and a meal
                            // plan) yields one RoomsType; the lists are recreated per product so
                            // names don't carry over.
                            foreach (var rooms in hotel.products)
                            {
                                #region Initialize Object
                                currentRoom = new RoomsType();
                                roomNames = new List<String>();
                                boardNames = new List<String>();
                                #endregion

                                foreach (var room in rooms.rooms)
                                {
                                    var roomCategory = room.room_category;
                                    if (roomCategory != null)
                                    {
                                        // Names take the form "category-description" when a
                                        // category exists, e.g. "Deluxe-Double Room", otherwise
                                        // just the description.
                                        roomNames.Add(roomCategory.ToString() + "-" + room.room_description.ToString());
                                    }
                                    else
                                    {
                                        roomNames.Add(room.room_description.ToString());
                                    }
                                }

                                currentRoom.RoomType = HotelRoomsInfo.GetHotelRoomInfo(roomNames);

                                // Adds one board name per requested room, all from the product's
                                // meal type, e.g. two rooms on meal type X give [X, X].
                                for (int i=0; i < _searchRequest.Request.Rooms.Length; i++)
                                {
                                    boardNames.Add(getMealType(rooms.meal_type.ToString()));                              
                                }

                                // FilterMealType is set only when every board name contains the
                                // product's mapped meal type, and it is looked up in upper case.
                                if (boardNames.All(x => x.Contains(getMealType(rooms.meal_type.ToString()))))
                                {
                                    currentRoom.FilterMealType = MapHotelBoardBasis.GetMappedBoardBasis(getMealType(rooms.meal_type.ToString()).ToUpper());
                                }
                                currentRoom.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(boardNames);
                                currentRoom.Status = "CheckRates";
                                currentRoom.CheckCNX = true;
                                currentRoom.CheckRatesMandatory = false;
                                // Marked non-refundable only when the field's text is exactly
                                // "true".
                                currentRoom.NonRefundable = (rooms.nonrefundable != null && rooms.nonrefundable.ToString() == "true");
                                var AdditionalInfo = rooms.additional_info;
                                if (AdditionalInfo != null && !string.IsNullOrEmpty(AdditionalInfo.ToString()))
                                {
                                    currentRoom.AdditionalDetails = AdditionalInfo;
                                }
                                decimal totPrice = new decimal();
                                // Takes the minimum selling price when it is present and higher
                                // than the price, otherwise the price: price 100 with minimum 120
                                // gives 120, with minimum 90 gives 100. It is then rounded to two
                                // decimals.
                                if (rooms.minimum_selling_price != null && !string.IsNullOrEmpty(rooms.minimum_selling_price.ToString()) && Convert.ToDecimal(rooms.minimum_selling_price) > Convert.ToDecimal(rooms.price))
                                {
                                    totPrice = Convert.ToDecimal(rooms.minimum_selling_price);
                                }
                                else if (rooms.price != null && rooms.price.ToString() != "")
                                {
                                    totPrice = Convert.ToDecimal(rooms.price);
                                }
                                currentRoom.TotalPrice = Math.Round(totPrice, 2);
                                currentRoom.RoomAmenities = currentRoomAmenity;
                                currentRoom.OtherFacilities = otherfacilities;
                                #region Cancel Policy
                                CancelPenaltiesType cPenalty = new CancelPenaltiesType();
                                var policies = rooms.policies;
                                string Deadline = string.Empty;
                                if (policies != null && policies.Count > 0)
                                {
                                    List<CancelPenaltyType> cpList = new List<CancelPenaltyType>();
                                    int i = 0;
                                    foreach (var penalty in policies)
                                    {
                                        CancelPenaltyType cpt = new CancelPenaltyType();
                                        cpt.AmountPercent = new AmountPercentType();
                                        cpt.AmountPercent.BasisType = AmountPercentTypeBasisType.FirstNightAmtIncTax;
                                        // The ratio becomes a percent of the first night including
                                        // tax, e.g. 0.5 gives 50.
                                        cpt.AmountPercent.Percent = Convert.ToDecimal((double)penalty.ratio * 100);
                                        // Each penalty runs from check-in minus its own
                                        // days_remaining up to the day before the next penalty
                                        // starts, and the last one runs to check-in. With
                                        // days_remaining 7 then 3 and check-in on day D, the first
                                        // covers D-7 to D-4 and the second D-3 to D.
                                        DateTime calDeadLine = _searchRequest.Request.StayDateRange.Start;
                                        if (policies.Count > 0 && i != policies.Count - 1)
                                        {
                                            calDeadLine = calDeadLine.AddDays(-Convert.ToInt32(policies[i + 1].days_remaining)).AddDays(-1);
                                        }
                                        // Only the first policy sets Deadline, so it holds
                                        // check-in minus the first entry's days_remaining.
                                        if (string.IsNullOrEmpty(Deadline))
                                        {
                                            Deadline = _searchRequest.Request.StayDateRange.Start.AddDays(-Convert.ToInt32(penalty.days_remaining)).ToString();
                                        }
                                        // The agent-aware helper adds the built penalty or
                                        // penalties to cpList by ref, using the start and end
                                        // dates worked out above.
                                        CancelPolicy.getCancelPolicyDeadLine(ref cpt, _searchRequest.Agent, _searchRequest.Request.StayDateRange.Start.AddDays(-Convert.ToInt32(penalty.days_remaining)), calDeadLine, traceid, "HotelsPro", ref cpList);
                                        i++;
                                    }
                                    cPenalty.CancelPenalties = cpList.ToArray();
                                }
                                else
                                {
                                    currentRoom.CheckCNX = true;
                                }
                                #endregion
                                #region Room Type Code
                                string sellingPrice = string.Empty;
                                // Uses the same rule as the total price, but keeps the raw text
                                // without rounding.
                                if (rooms.minimum_selling_price != null && !string.IsNullOrEmpty(rooms.minimum_selling_price.ToString()) && Convert.ToDecimal(rooms.minimum_selling_price) > Convert.ToDecimal(rooms.price))
                                {
                                    sellingPrice = rooms.minimum_selling_price.ToString();
                                }
                                else
                                {
                                    sellingPrice = rooms.price.ToString();
                                }
                                // The code joins product code, source id and the encoded price,
                                // currency and first deadline with '|', so readers of this code
                                // depend on that order.
                                currentRoom.RoomTypeCode = rooms.code + "|" + hotelInfo.SourceId + "|" + GetInfo(sellingPrice, rooms.currency.ToString(), Deadline);
                                // Without penalties the room keeps its default CancelPolicies, and
                                // the next line reads CancelPenalties from it.
                                if (cPenalty.CancelPenalties != null) currentRoom.CancelPolicies = cPenalty;
                                currentRoom.CnxPolicy = CancelPolicy.getCnxPolicy(currentRoom.CancelPolicies.CancelPenalties);
                                #endregion
                                roomTypes.Add(currentRoom);
                            }
                            hotelInfo.RoomTypes = roomTypes.ToArray();
                            // Overwritten on each matching hotel, so duplicate codes in the
                            // results leave only the last one serialized.
                            priceRS = Core.Common.Serialize(hotelInfo);

                            #endregion
                        }
                    }
                }
                else
                {
                    // When the response has no results field, the supplier text is passed back
                    // unchanged.
                    priceRS = pPriceRS;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a malformed key or an unexpected JSON shape, returns a
                // serialized error tagged with traceid and is audited as a room request event.
                priceRS = Audit.SerializeError(ex.Message, traceid);
                Audit.Add(traceid, EventType.HOTEL_ROOM_REQ.ToString(), ex.Message, ex.ToString(), "HotelsPro", false, "", "", 0, 0);
            }
            return priceRS;
        }
    }
}
