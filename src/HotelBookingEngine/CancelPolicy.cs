using System;
using System.Collections.Generic;
using System.Linq;

namespace HotelBookingEngine
{
    public static class CancelPolicy
    {
        /// <summary>
        /// Sets the penalty's window from..to and adds it to the list
        /// </summary>
        public static void getCancelPolicyDeadLine(ref CancelPenaltyType penalty, Agent agent, DateTime from, DateTime to, string traceId, string source, ref List<CancelPenaltyType> penalties)
        {
            penalty.Start = from;
            penalty.End = to;
            penalties.Add(penalty);
        }

        /// <summary>
        /// One readable line per penalty
        /// </summary>
        public static string getCnxPolicy(CancelPenaltyType[] penalties)
        {
            if (penalties == null)
                return string.Empty;
            return string.Join("\n", penalties.Select(p => p.AmountPercent.Percent + "% charge from " + p.Start.ToString("yyyy-MM-dd") + " to " + p.End.ToString("yyyy-MM-dd")));
        }
    }
}
