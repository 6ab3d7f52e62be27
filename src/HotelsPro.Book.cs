/*
 * Books a hotel with the HotelsPro supplier for one trace. It loads agent credentials, then reads
 * back the check-rates response saved earlier for this trace id. From that it builds the supplier
 * request and saves it, and sends it only when the IsBookingLive setting is "1". The supplier
 * reply is parsed and the booking detail is recorded. Failures in building or parsing are logged
 * rather than rethrown, and the caller gets an empty string.
 */
using Core;
using HotelBookingEngine;
using Microsoft.CSharp.RuntimeBinder;
using System;

namespace HotelSources
{
    public partial class HotelsPro : IHotel
    {
        #region Book

        public string Book(HotelBookRQ BookRequest)
        {
            string Response = string.Empty;
            string SupplierRequest = string.Empty;
            string SupplierResponse = string.Empty;
            // The traceid field is set first so every later log and save call in this method uses
            // this request's trace id.
            traceid = BookRequest.TraceId;

            // Declared outside the try because GetBookingRS needs the same parsed check-rates
            // object; it stays null if loading fails.
            dynamic CheckRatesResponse = null;

            bool isBooked = false;
            #region Get Credentials
            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                try
                {
                    #region Prepare Supplier Request

                    // Read back under the trace id, so a check-rates step must already have saved
                    // its response for this trace.
                    string RawCheckRatesResponse = Core.Audit.FetchHotelXml("HP/Booking/CheckRates_RS_" + BookRequest.TraceId, "json");
                    CheckRatesResponse = Newtonsoft.Json.JsonConvert.DeserializeObject(RawCheckRatesResponse);
                    SupplierRequest = GetBookingRQ(BookRequest, CheckRatesResponse);
                    Core.Audit.SaveXml("HP/Booking/RQ_" + traceid, SupplierRequest, "json");

                    #endregion
                }
                catch (Exception ex)
                {
                    Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), "error while generating book request: Exception - " + ex.Message, ex.ToString(), "HotelsPro");
                }
                #region Get Supplier Response
                // An empty request (preparation failed) or an IsBookingLive value other than "1"
                // skips the supplier call and goes to the error log.
                if (SupplierRequest != string.Empty && Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["IsBookingLive"]) == "1" && GetSupplierRS(SupplierRequest, ref SupplierResponse))
                {
                    #region Parse Response
                    try
                    {
                        // isBooked is passed by ref so the parser can report success, which is
                        // stored as text in the booking detail.
                        Response = GetBookingRS(CheckRatesResponse, SupplierResponse,BookRequest, ref isBooked);
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "HotelsPro", BookRequest.Agent.UserName, isBooked.ToString(), SupplierRequest, SupplierResponse, Core.Common.Serialize(BookRequest), Response,"HP");
                    }
                    catch (Exception ex)
                    {
                        Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), "exception while parsing booking response: Exception - " + ex.Message, ex.ToString() + " | Request:-" + SupplierRequest, "HotelsPro");
                    }
                    #endregion
                }
                else
                {
                    Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), "exception while supplier booking interation", "Request:-" + SupplierRequest + " Response:-" + SupplierResponse, "HotelsPro");
                }
                // Saved on every path that found credentials, including failures, so
                // SupplierResponse may be empty here.
                Core.Audit.SaveXml("HP/Booking/RS_" + traceid, SupplierResponse, "json");
                #endregion
            }
            else
                Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), "Credentials Not Found", string.Empty, "HotelsPro");
            #endregion 

            return Response;
        }
        #endregion 
    }
}
