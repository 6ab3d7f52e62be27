/*
 * Turns a supplier's JSON booking reply into a serialized HotelBookRS. The reply is parsed, and
 * only when it has a "code" value is the booking treated as made: the code becomes the supplier
 * reference, the "policies" list becomes cancellation penalties, and HTML-encoded notes are
 * gathered from the pre-booking document, the reply's "detail" and the customer's remarks. Errors
 * are logged under traceid.
 */
using HotelBookingEngine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;

namespace HotelSources
{
    public partial class HotelsPro : IHotel
    {

        private string GetBookingRS(dynamic docPre, string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            string BookResponse = string.Empty;
            try
            {
                dynamic root = JsonConvert.DeserializeObject(BookingRS);
                HotelBookRS BookRS = new HotelBookRS();
                BookRS.FileBookingId = BookingRQ.FileBookingId;
                // Starting at "Fail" means a reply without "code", or one that throws while being
                // read, still serializes as a failed booking.
                BookRS.Status = "Fail";
                if (root != null && root["code"] != null)
                {
                    try
                    {
                        BookRS.SupplierRef = root["code"];

                        CancelPenaltiesType cpt = new CancelPenaltiesType();
                        var policies = root["policies"];
                        int pcount = 0;
                        if (policies != null && policies.Count > 0)
                        {
                            List<CancelPenaltyType> CPs = new List<CancelPenaltyType>();
                            foreach (var Policy in policies)
                            {
                                CancelPenaltyType CP = new CancelPenaltyType();
                                CP.AmountPercent = new AmountPercentType();
                                CP.AmountPercent.BasisType = AmountPercentTypeBasisType.Percent;
                                // The ratio is a fraction of the price, so 0.25 becomes a 25
                                // percent penalty.
                                CP.AmountPercent.Percent = Convert.ToDecimal((double)Policy["ratio"] * 100);
                                DateTime CP_Date = BookingRQ.StayDateRange.Start;
                                // Each policy's window ends one day before the next policy begins,
                                // and the last one runs up to check-in; with check-in on the 10th
                                // and the next policy's days_remaining at 3, the end is the 6th.
                                if (policies.Count > 0 && pcount != policies.Count - 1)
                                    CP_Date = BookingRQ.StayDateRange.Start.AddDays(-Convert.ToInt32(policies[pcount + 1]["days_remaining"])).AddDays(-1);
                                // The window opens at check-in minus this policy's days_remaining;
                                // CPs is only handed out here, by reference.
                                CancelPolicy.getCancelPolicyDeadLine(ref CP, BookingRQ.Agent, BookingRQ.StayDateRange.Start.AddDays(-Convert.ToInt32(Policy["days_remaining"])), CP_Date, traceid, "HotelsPro", ref CPs);
                                pcount++;
                            }

                            cpt.CancelPenalties = CPs.ToArray();
                        }
                        // Set even with no policies, so the response carries an empty penalties
                        // object rather than none.
                        BookRS.CancelPolicies = cpt;
                        // The notes have their own try, so a failure here is logged but the
                        // booking still counts as successful.
                        try
                        {
                            if (docPre != null && docPre["additional_info"] != null && !string.IsNullOrEmpty(docPre["additional_info"].ToString()))
                            {
                                BookRS.ImportantInfo = WebUtility.HtmlEncode(docPre["additional_info"].ToString()) + "<br/>";
                            }
                            dynamic temp = root["detail"];
                            if (temp != null && !string.IsNullOrEmpty(temp.ToString()))
                            {
                                BookRS.ImportantInfo += WebUtility.HtmlEncode(temp.ToString()) + "<br/>";
                            }
                            if (!string.IsNullOrEmpty(BookingRQ.Remarks))
                                BookRS.ImportantInfo = BookRS.ImportantInfo + "<b>Customer Remarks:</b>" + WebUtility.HtmlEncode(BookingRQ.Remarks) + "<br/><br/>";
                        }
                        catch (Exception ex)
                        {
                            Core.Audit.HotelBookingLog(traceid, Core.EventType.BookRes.ToString(), ex.Message, ex.ToString(), "HotelsPro", false);
                        }
                        // Reached only when the supplier reference and penalties were built
                        // without an exception.
                        status = true;
                        BookRS.Status = "Success";
                    }
                    catch (Exception ex)
                    {
                        Core.Audit.HotelBookingLog(traceid, Core.EventType.BookRes.ToString(), ex.Message, ex.ToString(), "HotelsPro", false);
                    }
                }

                // Serialized for success and failure alike.
                BookResponse = Core.Common.Serialize(BookRS);
            }
            catch (Exception ex)
            {
                Core.Audit.HotelBookingLog(traceid, Core.EventType.BookRes.ToString(), ex.Message, ex.ToString(), "HotelsPro", false);
            }
            // Empty only when parsing or serializing threw.
            return BookResponse;
        }
    }
}
