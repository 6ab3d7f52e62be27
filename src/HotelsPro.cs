/*
 * Runs hotel searches and room pricing against the HotelsPro supplier and keeps each supplier
 * response in audit storage under the trace id so later calls can reuse it. Search and Price store
 * the request and trace id in instance fields, and GetSearchRQ reads those fields to build a
 * relative query string. When no usable response is saved, that query goes to the supplier and the
 * raw response is saved before it is parsed. Search_Filter reparses a saved response instead of
 * calling the supplier. Search and Search_Filter record their exceptions through Core.Audit rather
 * than throwing them.
 */
using HotelBookingEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using Core;

namespace HotelSources
{
    public partial class HotelsPro : IHotel
    {
        #region Global Variables

        // Global Variables
        HotelSearchRQ _searchRequest;
        /// <summary>
        /// Key for every audit entry and saved response. Search and Price set it, but Search_Filter
        /// only reads it, so a public call to Search_Filter depends on an earlier call on the same
        /// instance.
        /// </summary>
        string traceid = string.Empty;

        #endregion

        public HotelsPro()
        {
        }

        #region Search

        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            try
            {
                // When the credential lookup fails, only an audit entry is written and the
                // response is left as the caller passed it.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    // Function Variables
                    string RQ = string.Empty, RS = string.Empty;
                    int HotelCount = 0, RoomCount = 0;

                    // Setting Global Variable
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;

                    // The supplier is called when no meal type is requested and no response is
                    // saved for this trace id, or whenever a hotel is referenced. For example,
                    // MealType "BB" with a saved response and no HotelRef skips the supplier and
                    // reparses the saved data.
                    if ((string.IsNullOrEmpty(_searchRequest.Request.MealType) && !Core.Audit.IsExist("HP/Search/RS_" + traceid, "")) || _searchRequest.Request.HotelRef != null)
                    {
                        // Generating Search Request
                        try
                        {
                            // If building the request throws, RQ stays empty and is still passed
                            // to GetSupplierRS below.
                            RQ = GetSearchRQ();
                            Core.Audit.SaveXml("HP/Search/RQ_" + traceid, RQ, "json");
                        }
                        catch (Exception ex)
                        {
                            Core.Audit.Add(traceid, Core.EventType.SearchRequest.ToString(), "error while generating search request: Exception - " + ex.Message, ex.ToString(), "HotelsPro", false);
                        }

                        // Iteracting to supplier
                        if (GetSupplierRS(RQ, ref RS))
                        {
                            // Parsing Response
                            try
                            {
                                // The response is saved before parsing, so later Search or Price
                                // calls with this trace id find it even if parsing throws.
                                Core.Audit.SaveXml("HP/Search/RS_" + traceid, RS, "json");
                                GetSearchRS(RS, ref response, ref HotelCount, ref RoomCount);
                                Audit.Add(traceid, Core.EventType.SearchRequest.ToString(), "successfull supplier interation", string.Empty, "HotelsPro", true, RQ, RS, HotelCount, RoomCount);
                            }
                            catch (Exception ex)
                            {
                                Core.Audit.Add(traceid, Core.EventType.SearchRequest.ToString(), "exception while parsing response: Exception - " + ex.Message, ex.ToString(), "HotelsPro", false, RQ);
                            }
                        }
                        else
                            Core.Audit.Add(traceid, Core.EventType.SearchRequest.ToString(), "exception while supplier interation: Exception", string.Empty, "HotelsPro", false, RQ, RS);
                    }
                    else
                        Search_Filter(ref response);
                }
                else
                    Core.Audit.Add(traceid, Core.EventType.SearchRequest.ToString(), "Credentials Not Found", string.Empty, "HotelsPro", false);
            }
            catch (Exception ex)
            {
                Core.Audit.Add(traceid, Core.EventType.SearchRequest.ToString(), ex.Message, ex.ToString(), "HotelsPro", false);
            }
        }

        public void Search_Filter(ref HotelSearchRS response)
        {
            try
            {
                // Function Variables
                string RS = string.Empty;

                try
                {
                    // Fetching Response from Audit
                    int HotelCount = 0, RoomCount = 0;
                    // Loads the response saved by an earlier Search under the same key. The hotel
                    // and room counts filled by parsing are not used afterwards.
                    RS = Core.Audit.FetchHotelXml("HP/Search/RS_" + traceid, "json");
                    GetSearchRS(RS, ref response, ref HotelCount, ref RoomCount);
                }
                catch (Exception ex)
                {
                    Core.Audit.Add(traceid, Core.EventType.SearchRequest.ToString(), "exception while applying mealtype filter: Exception- " + ex.Message, ex.ToString(), "HotelsPro", false, Core.Common.Serialize<HotelSearchRQ>(_searchRequest));
                }
            }
            catch (Exception ex)
            {
                Core.Audit.Add(traceid, Core.EventType.SearchRequest.ToString(), ex.Message, ex.ToString(), "HotelsPro", false);
            }
        }

        #endregion

        #region Price

        /// <summary>
        /// Returns the parsed room data for HotelId as a string. It returns an empty string when
        /// credentials are missing, the supplier call fails or parsing throws.
        /// </summary>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            string RS = string.Empty;
            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                // Function Variables
                string RQ = string.Empty, searchRS = string.Empty;

                // Setting Global Variable
                _searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;

                // Generating Search Request
                try
                {
                    searchRS = Core.Audit.FetchHotelXml("HP/Search/RS_" + traceid, "json");

                    // A new request is built only when the saved search response is an empty
                    // string.
                    if (searchRS == string.Empty)
                    {
                        RQ = GetSearchRQ();
                    }
                }
                catch (Exception ex)
                {
                    Core.Audit.Add(traceid, Core.EventType.RoomRequest.ToString(), "error while generating search request: Exception - " + ex.Message, ex.ToString(), "HotelsPro", false);
                }

                // Iteracting to supplier
                if (searchRS != string.Empty || GetSupplierRS(RQ, ref searchRS))
                {
                    // Parsing Response
                    try
                    {
                        RS = GetRoomRS(searchRS, HotelId);
                        // The parsed room result is saved under a key that combines the trace id
                        // and the source name.
                        Core.Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.HotelsPro.ToString(), RS, "");
                    }
                    catch (Exception ex)
                    {
                        Core.Audit.Add(traceid, Core.EventType.RoomRequest.ToString(), "exception while parsing response: Exception - " + ex.Message, ex.ToString(), "HotelsPro", false, RQ);
                    }
                }
                else
                    Core.Audit.Add(traceid, Core.EventType.RoomRequest.ToString(), "exception while supplier interation", string.Empty, "HotelsPro", false, RQ, searchRS);
            }
            else
                Core.Audit.Add(traceid, Core.EventType.RoomRequest.ToString(), "Credentials Not Found", string.Empty, "HotelsPro", false);

            return RS;
        }

        #endregion

        #region Generate Request

        /// <summary>
        /// Reads _searchRequest, so Search or Price must have set it first.
        /// </summary>
        private string GetSearchRQ()
        {
            Request request = _searchRequest.Request;

            // A referenced hotel with no HotelsPro hotel code yields an empty request string.
            if (request.HotelRef != null && !string.IsNullOrEmpty(request.HotelRef.HotelId) && string.IsNullOrEmpty(request.HotelCity.HotelsProHC))
                return string.Empty;

            StringBuilder rq = new StringBuilder();

            string paxes = string.Empty;
            foreach (RoomStayCandidatesType roomStayCandidateType in request.Rooms)
            {
                // Each room adds one pax group: the adult count (PaxCode "10"), then one entry per
                // child age (PaxCode "8"). Groups are joined by "&pax=". First() throws if a room
                // has no "10" entry. For example, 2 adults with children aged 5 and 8, plus a
                // second room with 1 adult, gives "2,5,8&pax=1".
                paxes = paxes + (paxes != "" ? "&pax=" : "") + (roomStayCandidateType.GuestCounts.Where(a => a.PaxCode == "10").First().Count).ToString();
                // Child
                GuestCountType childCount = roomStayCandidateType.GuestCounts.Where(x => x.PaxCode == "8").FirstOrDefault();
                if (childCount != null)
                {
                    for (int i = 0; i <= childCount.Count - 1; i++)
                    {
                        // Takes the first Count values of the comma-separated Age list. If it
                        // holds fewer values than Count, indexing throws.
                        paxes = paxes + "," + childCount.Age.Split(',')[i];
                    }
                }
            }


            // Hotel List
            StringBuilder hotelCodes = new StringBuilder();
            if (!string.IsNullOrEmpty(request.HotelCity.HotelsProHC))
            {
                // Removes surrounding whitespace and then leading and trailing commas, so " ,A,B,
                // " becomes "A,B".
                hotelCodes.Append(request.HotelCity.HotelsProHC.Trim().TrimStart(',').TrimEnd(','));
            }

            // Uses hotel_code whenever hotel codes exist; otherwise it uses only the first
            // comma-separated destination code. Dates are formatted yyyy-MM-dd, and nationality
            // and currency come from GeneralInfo.
            rq.Append("search/?pax=" + paxes + "&checkin=" + request.StayDateRange.Start.ToString("yyyy-MM-dd") + "&checkout=" + request.StayDateRange.End.ToString("yyyy-MM-dd") + "&" + ((hotelCodes.ToString() != "") ? "hotel_code=" + hotelCodes.ToString() : "destination_code=" + request.HotelCity.HotelsProCode.Split(',')[0]) + "&client_nationality=" + _searchRequest.GeneralInfo.ClientNationality + "&currency=" + _searchRequest.GeneralInfo.RequestedCurrency);

            return rq.ToString();
        }

        #endregion
    }
}
