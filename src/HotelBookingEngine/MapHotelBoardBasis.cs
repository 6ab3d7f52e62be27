/*
 * Normalizes a supplier's board name or code to one of the five master codes through a
 * case-insensitive table. A value not in the table is returned upper-cased instead of mapped.
 */
using System;
using System.Collections.Generic;

namespace HotelBookingEngine
{
    /// <summary>
    /// Maps a supplier's board names and codes to the master codes RO, BB, HB, FB and AI
    /// </summary>
    public static class MapHotelBoardBasis
    {
        /// <summary>
        /// Keys ignore case, so "half board" gives HB; names and codes share one table, so "Ultra"
        /// and "UL" both give AI.
        /// </summary>
        private static readonly Dictionary<string, string> MasterBoardBasis = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Room Only", "RO" }, { "RO", "RO" },
            { "Breakfast English", "BB" }, { "Breakfast Continental", "BB" }, { "BE", "BB" }, { "BC", "BB" }, { "BB", "BB" },
            { "Half Board", "HB" }, { "HB", "HB" },
            { "Full Board", "FB" }, { "FB", "FB" },
            { "All Inclusive", "AI" }, { "AI", "AI" }, { "Ultra", "AI" }, { "UL", "AI" }
        };

        public static string GetMappedBoardBasis(string boardBasis)
        {
            // An unknown "Bed and Breakfast" comes back as "BED AND BREAKFAST"; a null board
            // throws ArgumentNullException from TryGetValue.
            return MasterBoardBasis.TryGetValue(boardBasis, out string masterCode) ? masterCode : boardBasis.ToUpper();
        }

        public static bool IsMasterBoardBasis(string boardBasis)
        {
            // ContainsValue scans the values with the default case-sensitive comparer, so "BB" is
            // a master code but "bb" is not.
            return MasterBoardBasis.ContainsValue(boardBasis);
        }
    }
}
