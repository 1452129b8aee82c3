/*
 * Decides whether a host name or address refers to this machine by comparing it, lowercased,
 * against fixed loopback aliases plus the machine's own name and resolved addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;

using log4net;

namespace ConfigurationBackup.Tools
{
    public static class LocalhostHelper
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static IEnumerable<string> GetNames()
        {
            List<string> names = new List<string> { "localhost", "127.0.0.1", "ip6-localhost", "0:0:0:0:0:0:0:1", "::1" };

            // If the DNS lookup fails, the error is logged and only the fixed loopback list is
            // returned.
            try
            {
                string name = Dns.GetHostName();
                names.Add(name.ToLower());
                names.AddRange(Dns.GetHostAddresses(name).Select(ip => ip.ToString().ToLower()));
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

            return names;
        }

        /// <summary> Проверка на локальный хост </summary>
        public static bool IsLocalhost(string hostNameOrAddress)
        {
            // Null or blank input gives false, and the list is rebuilt, with DNS lookups, on every
            // call.
            return (!string.IsNullOrWhiteSpace(hostNameOrAddress))
                && GetNames().Contains(hostNameOrAddress.ToLower());
        }
    }
}
