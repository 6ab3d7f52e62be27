/*
 * Runs a rate check against the HotelsPro supplier. It loads credentials for the agent mapping,
 * builds a provision request path from the room type code, sends it through GetSupplierRS and
 * parses the reply with GetCheckRatesRS. Each stage writes to Audit under the shared traceid
 * field. Most failures are logged rather than thrown.
 */
using Auditer;
using Core;
using HotelBookingEngine;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;

namespace HotelSources
{
    /// <summary>
    /// HotelsPro API Integration Class
    /// </summary>
    public partial class HotelsPro : IHotel
    {
        #region CheckRate Call

        /// <summary>
        /// Check Room Rates
        /// </summary>
        /// <param name="CheckRatesRequest">CheckRateRQ</param>
        public string CheckRates(CheckRatesRQ CheckRatesRequest)
        {
            string response = string.Empty, supplierResponse = string.Empty;
            // Set first so that every audit entry for this check carries the request's trace id.
            traceid = CheckRatesRequest.TraceId;
            try
            {
                if (getCredentials(CheckRatesRequest.AgentSupplierMapping))
                {
                    string request = string.Empty;
                    try
                    {
                        request = GetCheckRatesRQ(CheckRatesRequest);
                        Audit.SaveXml("HP/Booking/CheckRates_RQ_" + traceid, request, "json");
                    }
                    catch (Exception e) { Audit.Add(traceid, EventType.Book.ToString(), "error while generating prebook request: Exception - " + e.Message, e.ToString(), "HotelsPro", false); }

                    // GetSupplierRS fills supplierResponse through the ref argument, and only a
                    // true result leads to parsing.
                    if (GetSupplierRS(request, ref supplierResponse))
                    {
                        try
                        {
                            Audit.SaveXml("HP/Booking/CheckRates_RS_" + traceid, supplierResponse, "json");
                            // response keeps its empty initial value unless this parse completes.
                            response = GetCheckRatesRS(supplierResponse, CheckRatesRequest);
                            Audit.Add(traceid, EventType.Book.ToString(), "successfully done supplier booking", String.Empty, "HotelsPro", true, request, supplierResponse);
                        }
                        catch (Exception e) { Audit.Add(traceid, EventType.Book.ToString(), "exception while parsing booking response: Exception - " + e.Message, e.ToString(), "HotelsPro", false, request); }

                    }
                    else Audit.Add(traceid, EventType.Book.ToString(), "exception while supplier booking interation", String.Empty, "HotelsPro", false, request, supplierResponse);
                }
                else Audit.Add(traceid, EventType.Book.ToString(), "Credentials Not Found", String.Empty, "HotelsPro", false);
            }
            catch (Exception ex)
            {
                // Parses whatever supplierResponse held when the error occurred, which may still
                // be empty; an exception thrown here is not caught.
                response = GetCheckRatesRS(supplierResponse, CheckRatesRequest);
                Audit.Add(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "HotelsPro", false);
            }
            return response;
        }

        #endregion

        #region CheckRate RQ
        /// <summary>
        /// Builds the provision request path from the room type code
        /// </summary>
        private string GetCheckRatesRQ(CheckRatesRQ CheckRequest)
        {
            StringBuilder CheckRqstBuilder = new StringBuilder();
            // Only the text before the first '|' is used. For example, RoomTypeCode "A1|B2" gives
            // "provision/A1", and a code with no '|' is used whole. A null code throws, and the
            // caller catches and logs it.
            CheckRqstBuilder.Append("provision/" + CheckRequest.Accommodation.RoomTypeCode.Split('|')[0]);
            return CheckRqstBuilder.ToString();
        }

        #endregion
    }
}
