using HotelBookingEngine;
using System.Collections.Generic;
using System.Linq;

namespace Core
{
    public static class Credentials
    {
        /// <summary>
        /// Fills the supplier's user name, password and currency from the agent's mapping of that supplier
        /// </summary>
        public static bool getCredentials(List<AgentSupplierMapping> mappings, ref string userName, ref string password, ref string currency, string traceId, string supplierCode, bool isActive)
        {
            AgentSupplierMapping mapping = mappings?.FirstOrDefault(m => m.SupplierCode == supplierCode && m.IsActive == isActive);
            if (mapping == null)
                return false;
            userName = mapping.UserName;
            password = mapping.Password;
            currency = mapping.Currency;
            return true;
        }
    }
}
