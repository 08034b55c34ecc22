/*
 * Finds the first mapping whose SupplierCode equals supplierCode exactly and copies its user name
 * and password into the ref arguments; with a null list or no match it returns false and leaves
 * them unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using HotelBookingEngine;

namespace Core
{
    public static class Credentials
    {
        public static bool getCredentials(ref List<AgentSupplierMapping> agentSupplierMapping, ref string userName, ref string password, ref string idPassword, string traceId, string supplierCode, bool isActive)
        {
            AgentSupplierMapping mapping = agentSupplierMapping == null ? null : agentSupplierMapping.FirstOrDefault(m => m.SupplierCode == supplierCode);
            if (mapping == null) return false;

            userName = mapping.UserName;
            password = mapping.Password;
            return true;
        }
    }
}
