/*
 * Turns a supplier pre-booking JSON reply into serialized CheckRatesRS XML. It picks the selling
 * price and builds cancellation penalties from the policy list. It then writes the new price, the
 * policies and the first deadline back into the room list cached under the same trace id. Nested
 * try blocks let failures in the room-cache or info steps be audited without losing the price
 * result. An outer failure returns the bare exception message instead of XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HotelBookingEngine;
using Newtonsoft.Json;
using Core;
using Auditer;

namespace HotelSources
{
    public partial class HotelsPro : IHotel
    {
        private string GetCheckRatesRS(string PreBookingRS, CheckRatesRQ CheckRatesRequest)
        {
            string strResponse = string.Empty;
            try
            {
                dynamic obj = JsonConvert.DeserializeObject(PreBookingRS);
                CheckRatesRS CheckRatesResponse = new CheckRatesRS();
                CheckRatesResponse.TraceId = traceid;
                // Status stays "Fail" when the JSON deserializes to null.
                CheckRatesResponse.Status = "Fail";
                var minimumSellingPrice = string.Empty;
                if (obj != null)
                {
                    try
                    {
                        var ImportantInfo = string.Empty;
                        var SellingPrice = string.Empty;
                        minimumSellingPrice = obj["minimum_selling_price"];
                        // Picks the larger of minimum_selling_price and price. For example, a
                        // minimum of 120.00 and a price of 110.50 gives 120.00, while an empty
                        // minimum falls back to price.
                        if (minimumSellingPrice != "" && !string.IsNullOrEmpty(obj["minimum_selling_price"].ToString()) && Convert.ToDecimal(obj["minimum_selling_price"]) > Convert.ToDecimal(obj["price"]))
                            SellingPrice = obj["minimum_selling_price"];
                        else
                            SellingPrice = obj["price"];
                        // Only the response total is rounded to two decimals; SellingPrice keeps
                        // the raw supplier string for the comparison with the room code below.
                        CheckRatesResponse.TotalAmount = Convert.ToString(Math.Round(Convert.ToDecimal(SellingPrice),2));
                        var Cancellations = new CancelPenaltiesType();
                        dynamic policies = obj["policies"];
                        var supplierdeadline = string.Empty;
                        if (policies != null && policies.Count > 0)
                        {
                            int i = 0; List<CancelPenaltyType> CancelPenalties = new List<CancelPenaltyType>();
                            foreach (var policy in policies)
                            {
                                var cancelpen = new CancelPenaltyType();
                                cancelpen.AmountPercent = new AmountPercentType();
                                cancelpen.AmountPercent.BasisType = AmountPercentTypeBasisType.cancellationPenaltyAmount;
                                // ratio is a fraction, so 0.25 becomes a 25 percent penalty.
                                cancelpen.AmountPercent.Percent = Convert.ToDecimal((double)policy["ratio"] * 100);
                                var deadtime = CheckRatesRequest.StayDateRange.Start;
                                // Each window ends one day before the next policy begins. With
                                // check-in on the 20th and a next days_remaining of 3, deadtime is
                                // the 16th; the last policy keeps the check-in date.
                                if (i + 1 <= policies.Count - 1)
                                    deadtime = CheckRatesRequest.StayDateRange.Start.AddDays(-Convert.ToInt32(policies[i + 1]["days_remaining"])).AddDays(-1);
                                // Taken from the first policy only, formatted as yyyy-MM-dd, and
                                // later injected into the room code.
                                if (string.IsNullOrEmpty(supplierdeadline))
                                    supplierdeadline = CheckRatesRequest.StayDateRange.Start.AddDays(-Convert.ToInt32(policy["days_remaining"])).ToString("yyyy-MM-dd");
                                // The loop never adds to CancelPenalties itself; entries reach the
                                // list only through this by-ref call, which gets the window start
                                // (check-in minus days_remaining) and deadtime as the end.
                                CancelPolicy.getCancelPolicyDeadLine(ref cancelpen, CheckRatesRequest.Agent, CheckRatesRequest.StayDateRange.Start.AddDays(-Convert.ToInt32(policy["days_remaining"])), deadtime, traceid, "HotelsPro", ref CancelPenalties);
                                i++;
                            }
                            // With no policies, CancelPenalties is left unset on an empty
                            // CancelPenaltiesType.
                            Cancellations.CancelPenalties = CancelPenalties.ToArray();
                        }
                        CheckRatesResponse.CancelPolicies = Cancellations;
                        try
                        {
                            // Loads the room list saved earlier under this trace id; the same key
                            // is overwritten below, so later steps see the updated room.
                            var SupplierRoomsXml = Audit.FetchHotelXml("Rooms/ParseRS_" + traceid + "_" + HotelBookingEngine.HotelSource.HotelsPro.ToString(), "");
                            HotelRoomRS Supplierdetails = Common.Deserialize<HotelRoomRS>(SupplierRoomsXml);
                            for (int j = 0; j < Supplierdetails.RoomTypes.Count(); j++)
                            {
                                if (CheckRatesRequest.Accommodation.RoomTypeCode == Supplierdetails.RoomTypes[j].RoomTypeCode)
                                {
                                    Supplierdetails.RoomTypes[j].CancelPolicies = Cancellations;
                                    // Decodes the last '|' segment of the room code and compares
                                    // its first field with SellingPrice as text, so "110.5" and
                                    // "110.50" count as different and trigger the overwrite.
                                    if (SellingPrice != EncryptDecryptData.Decode(CheckRatesRequest.Accommodation.RoomTypeCode.Split('|')[CheckRatesRequest.Accommodation.RoomTypeCode.Split('|').Length - 1]).Split('|')[0])
                                    {
                                        Supplierdetails.RoomTypes[j].TotalPrice = Convert.ToDecimal(CheckRatesResponse.TotalAmount);
                                    }
                                    break;
                                }
                            }
                            Supplierdetails.RoomTypes = Supplierdetails.RoomTypes.Select(c =>
                            {
                                // Only for the requested room, the literal "supplierdeadline"
                                // inside the decoded last segment is replaced with the computed
                                // date and re-encoded; Replace swaps every occurrence of that
                                // segment text in the code.
                                c.RoomTypeCode = CheckRatesRequest.Accommodation.RoomTypeCode == c.RoomTypeCode ? c.RoomTypeCode.Replace(c.RoomTypeCode.Split('|')[c.RoomTypeCode.Split('|').Length - 1], EncryptDecryptData.Encode(EncryptDecryptData.Decode(c.RoomTypeCode.Split('|')[c.RoomTypeCode.Split('|').Length - 1]).Replace("supplierdeadline", supplierdeadline))) : c.RoomTypeCode;
                                return c;
                            }).ToArray();
                            // The XML declaration is stripped before the list is cached again.
                            Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelBookingEngine.HotelSource.HotelsPro.ToString(), Common.Serialize<HotelRoomRS>(Supplierdetails).Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", ""), "");
                        }
                        catch (Exception RoomEx) { Audit.Add(traceid, EventType.CheckRates.ToString(), RoomEx.Message, RoomEx.ToString(), "HotelsPro", false); }
                        try
                        {
                            ImportantInfo = obj["additional_info"];
                            // Appended with a "<br/>" separator after any existing ImportantInfo.
                            if (ImportantInfo != "" && !string.IsNullOrEmpty(ImportantInfo.ToString()))
                                CheckRatesResponse.ImportantInfo = CheckRatesResponse.ImportantInfo + ImportantInfo + "<br/>";
                        }
                        catch (Exception importEx) { Audit.Add(traceid, EventType.CheckRates.ToString(), importEx.Message, importEx.ToString(), "HotelsPro", false); }
                        // Set even when the room-cache or info step failed, since those errors are
                        // only audited.
                        CheckRatesResponse.Status = "Success";
                    }
                    catch (Exception RSEx)
                    {
                        // Status carries the exception message rather than "Fail".
                        CheckRatesResponse.Status = RSEx.Message;
                        Audit.Add(traceid, EventType.CheckRates.ToString(), RSEx.Message, RSEx.ToString(), "HotelsPro", false);
                    }
                }
                // Serialized whether or not parsing succeeded, so callers must inspect Status.
                strResponse = Common.Serialize<CheckRatesRS>(CheckRatesResponse);
            }
            catch (Exception Ex)
            { strResponse = Ex.Message; Audit.Add(traceid, EventType.CheckRates.ToString(), Ex.Message, Ex.ToString(), "HotelsPro", false); }
            return strResponse;
        }
    }
}
