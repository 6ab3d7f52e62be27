/*
 * Sends HotelsPro API requests for cancellation and builds booking request strings, and also maps
 * supplier meal and facility codes to readable text. In cancellation, getCredentials first loads
 * _userName and _password, then GetSupplierRS sends the request and the JSON reply becomes a
 * serialized HotelCancelRQRS. GetSupplierRS picks the URL, HTTP method, content type and body from
 * substrings of the request path, so callers must pass paths shaped like "book/...?...",
 * "cancel/..." or "provision...". The traceid field is shared state used in audit names and error
 * serialization, and CancelBookingRQRS sets it before anything else.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Web;
using System.Net;
using System.Text;
using System.Linq;
using Core;
using HotelBookingEngine;
using Newtonsoft.Json;

namespace HotelSources
{
    public partial class HotelsPro : IHotel
    {
        /// <summary>
        /// These are filled by reference in getCredentials and read by GetSupplierRS for the Basic
        /// Authorization header, so credentials must be loaded before any request is sent.
        /// </summary>
        public string _userName = string.Empty;
        public string _password = string.Empty;
        /// <summary>
        /// GetSupplierRS prefixes this base URL to every request path that does not contain
        /// "static".
        /// </summary>
        public static string HotelActionURL = "https://api2.hotelspro.com/api/v2/";

        /// <summary>
        /// Returns "book/{code}?" followed by a form-encoded body, where code is read from doc.
        /// GetSupplierRS later splits this string at '?': the path goes into the URL and the rest
        /// is posted as the body. For example, room 1 with adult John Smith and room 2 with child
        /// Ann Lee aged 5 gives "name=1,John,Smith,adult&amp;name=2,Ann,Lee,child,5".
        /// </summary>
        private string GetBookingRQ(HotelBookRQ BookRequest, dynamic doc)
        {
            StringBuilder sb = new StringBuilder();
            string nameString= string.Empty;
            for (int i = 0; i <= BookRequest.Rooms.Length - 1; i++)
            {
                for (int a = 0; a <= BookRequest.Rooms[i].Adults.Length - 1; a++)
                {
                    // The room number is the 1-based room index. Only the very first entry goes in
                    // without a leading '&'.
                    nameString = nameString + (nameString == string.Empty ? "" : "&") + "name=" +(i+1).ToString()+ "," + FormValue(BookRequest.Rooms[i].Adults[a].FirstName) + "," + FormValue(BookRequest.Rooms[i].Adults[a].LastName) + ",adult";
                  }
                if (BookRequest.Rooms[i].Childs!=null)
                if (BookRequest.Rooms[i].Childs.Length > 0)
                {
                    for (int c = 0; c <= BookRequest.Rooms[i].Childs.Length - 1; c++)
                    {
                        // Each child entry adds its age as a fifth comma-separated field.
                        nameString = nameString + "&name=" + (i+1).ToString()+ "," + FormValue(BookRequest.Rooms[i].Childs[c].FirstName) + "," + FormValue(BookRequest.Rooms[i].Childs[c].LastName) + ",child," + BookRequest.Rooms[i].Childs[c].Age;
                    }
                }

            }
            sb.Append("book/" + doc["code"] + "?"
                                + nameString
                                + "&agency_ref_id=" + traceid
                                + "&special_request=" + FormValue(BookRequest.Remarks));
            return sb.ToString();
        }

        /// <summary>
        /// Escaping stops '&amp;' or spaces inside a name or remark from splitting the form fields.
        /// A null or empty value becomes an empty string.
        /// </summary>
        private static string FormValue(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value);
        }



        /// <summary>
        /// Returns the serialized cancel result on success, or the serialized error from
        /// GetSupplierRS if the request fails. Returns the exception message if an outer exception
        /// occurs. Returns an empty string if credentials are missing or the response cannot be
        /// parsed.
        /// </summary>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            string response = string.Empty;
            string pResponse = string.Empty;
            traceid = CancelRequest.TraceId;

            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                {
                    StringBuilder sb = new StringBuilder();
                    // The "cancel/" path makes GetSupplierRS send a POST request with this same
                    // string as the body.
                    sb.Append("cancel/" + CancelRequest.SupplierRef);
                    Audit.SaveXml("HP/Cancel/RQ_" + traceid, sb.ToString(), "json");
                    if (GetSupplierRS(sb.ToString(), ref response))
                    {
                        try
                        {
                            Audit.SaveXml("HP/Cancel/RS_" + traceid, response, "json");
                            HotelBookingEngine.HotelCancelRQRS objStatus = new HotelBookingEngine.HotelCancelRQRS();
                            dynamic doc = JsonConvert.DeserializeObject(response);
                            if (doc != null)
                            {
                                objStatus.CancelId = doc["code"];
                                // The status is set to Confirmed whenever the response parses to
                                // non-null JSON; no other field is checked.
                                objStatus.CancelStatus = "Confirmed";
                            }
                            pResponse = Common.Serialize(objStatus);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "HotelsPro", false, "", "");
                        }
                    }
                    else
                        pResponse = response;

                }
                else
                    Audit.Add(traceid, EventType.Cancel.ToString(), "Credentials Not Found", "", "HotelsPro");
            }
            catch (Exception ex)
            {
                pResponse = ex.Message;
                Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "HotelsPro", false, "", "");
            }
            return pResponse;
        }

        /// <summary>
        /// Any code not listed here is returned unchanged.
        /// </summary>
        public string getMealType(string code)
        {
            switch (code)
            {

                case "UL":
                    return "Ultra";

                case "AI":
                    return "All Inclusive";

                case "FB":
                    return "Full Board";
                case "HB":
                    return "Half Board";
                case "BE":
                    return "Breakfast English";
                case "BC":
                    return "Breakfast Continental";
                case "RO":
                    return "Room Only";
                default:
                    return code;
            }

        }
        /// <summary>
        /// Any code not listed here is returned unchanged.
        /// </summary>
        public string getFacilityType(string code)
        {
            switch (code)
            {

                case "101":
                    return "Hotel";

                case "102":
                    return "Nearby";

                case "103":
                    return "Rooms";
                default:
                    return code;
            }

        }
    

    /// <summary>
    /// Returns true and puts the response body in pResponse. On any exception it returns false, and
    /// pResponse holds the serialized error.
    /// </summary>
    private bool GetSupplierRS(string pRequest, ref string pResponse)
        {
            // Paths containing "static" are used as full URLs. For paths containing "book", only
            // the part before '?' goes into the URL.
            HttpWebRequest objRequest = (HttpWebRequest)WebRequest.Create((!pRequest.Contains("static")?HotelActionURL:"")+(pRequest.Contains("book") ? pRequest.Split('?')[0] : pRequest));
            try
            {
                objRequest.ContentType = pRequest.Contains("book")?"application/x-www-form-urlencoded":"application/json; charset=utf-8";
                objRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(_userName + ":" + _password)));
                // Provision, book and cancel requests are sent as POST; every other request is
                // sent as GET with no body.
                if (pRequest.Contains("provision") || pRequest.Contains("book/") || pRequest.Contains("cancel/"))
                {
                    objRequest.Method = "POST";
                    // For book requests, the body is the form data after '?'. Otherwise, the whole
                    // path string is posted.
                    byte[] requestBytes = Encoding.UTF8.GetBytes(pRequest.Contains("book")?pRequest.Split('?')[1]:pRequest);
                    objRequest.ContentLength = requestBytes.Length;
                    using (Stream strWrite = objRequest.GetRequestStream())
                    {
                        strWrite.Write(requestBytes, 0, requestBytes.Length);
                        strWrite.Flush();
                        strWrite.Close();
                    }
                }
                else
                    objRequest.Method = "GET";
                // GetResponse throws on an error HTTP status, so those failures also reach the
                // catch block and return false.
                using (HttpWebResponse objResponse = (HttpWebResponse)objRequest.GetResponse())
                {
                    StreamReader stResponse = new StreamReader(objResponse.GetResponseStream());
                    pResponse = stResponse.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                pResponse = Audit.SerializeError(ex.Message, traceid);
                return false;
            }
            return true;
        }

        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            string SellingCurrency = string.Empty;
            // The selling currency is requested here but not used afterwards.
            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref SellingCurrency, traceid, "PRO", true);
        }

        /// <summary>
        /// Joins total, currency and the deadline with '|' and then encodes the result. An empty
        /// deadline is replaced by the literal "supplierdeadline", so "100", "USD" and "" become
        /// "100|USD|supplierdeadline". A non-empty deadline is parsed with Convert.ToDateTime and
        /// written as yyyy-MM-dd.
        /// </summary>
        private string GetInfo(string total, string currency, string supplierdeadline)
        {
            string info = total + "|" + currency + "|" + (supplierdeadline == "" ? "supplierdeadline" : Convert.ToDateTime(supplierdeadline).ToString("yyyy-MM-dd"));
            return EncryptDecryptData.Encode(info);
        }
    }
}
