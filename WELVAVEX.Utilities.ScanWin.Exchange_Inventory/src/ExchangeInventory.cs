using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using WELVAVEX.Common.Logger;
using WELVAVEX.Common.Logger.Enums;
using WELVAVEX.Common.Logger.Serilog;
using WELVAVEX.Common.Utilities.Helpers;
using WELVAVEX.Utilities.ScanWin.Common.Model;

namespace WELVAVEX.Utilities.ScanWin.Exchange_Inventory
{
    public class ExchangeInventory : IExchangeInventory
    {
        private List<Dictionary<string, string>> _ExchangeProperties;
        private readonly ILogger _logger;
        private readonly IOptions _options;

        public List<ExchangeServer> ExchangeServers => _ExchangeServers;
        private readonly List<ExchangeServer> _ExchangeServers = new List<ExchangeServer>();

        // default constructor
        public ExchangeInventory()
        {
            _logger = Serilogger.Instance;
            _options = Common.Model.Options.Instance;
        }

        /// <summary>
        /// Entry function to discover Exchange Servers in the domain
        /// </summary>
        public void InventoryExchangeServers()
        {
            _ExchangeProperties = new List<Dictionary<string, string>>();

            try
            {
                // look for Exchange Servers in domain

                _logger.LogMessage(LogTo.Console, MessageLevel.Verbose, "ExchangeInventory",
                    "Discovering Exchange Servers from domain " + _options.ExchangeDomain);


                var dn = _options.ExchangeDomain;
                if (dn.Contains("DC=", StringComparison.InvariantCultureIgnoreCase))
                    dn = dn.GetDomainFromDn(); // converting domain DN>URL

                // create the object to request the current domain. Can use 'domain.com' or 'dc=domain,dc=com'
                using var rootDseEntry = new DirectoryEntry(string.Format("LDAP://{0}/rootDSE", dn));
                if (!string.IsNullOrEmpty(_options.UserName))
                {
                    rootDseEntry.Username = _options.UserName;
                    rootDseEntry.Password = _options.Password;
                }

                // create the LDAP call to find servers in the configuration naming context.
                using var configurationEntry = new DirectoryEntry(string.Format("LDAP://{0}/{1}", dn,
                    rootDseEntry.Properties["configurationNamingContext"].Value.ToString()));
                if (!string.IsNullOrEmpty(_options.UserName))
                {
                    configurationEntry.Username = _options.UserName;
                    configurationEntry.Password = _options.Password;
                }

                // add the search filter for Exchange servers
                using var searcher = new DirectorySearcher(configurationEntry,
                    "(&(objectClass=msExchExchangeServer))");

                // Get all the computer objects.
                using var allServers = searcher.FindAll();

                // Loop through each directory entry, pull out pertinent details.
                GetExchangeServers(allServers);
            }
            catch (Exception ex)
            {
                _logger.LogMessage(LogTo.Console, MessageLevel.Error, "ExchangeInventory", "Error : " + ex.Message);
            }
        }

        /// <summary>
        /// Extract stuff from the Active Directory Search result
        /// </summary>
        /// <param name="src"></param>
        private void GetProperties(SearchResultCollection src)
        {
            // loop through each result to get property information
            foreach (SearchResult result in src)
            {
                var lDict = new Dictionary<string, string>();
                foreach (PropertyValueCollection property in result.GetDirectoryEntry().Properties)
                {
                    // flatten values if a list is found
                    if (property.Value.GetType().IsArrayOf<object>())
                    {
                        var lStrBuilder = new StringBuilder();
                        var iCount = 0;
                        foreach (var value in property.Value as object[])
                        {
                            if (value != null && !string.IsNullOrEmpty(value.ToString()))
                            {
                                if (iCount > 0)
                                    lStrBuilder.Append(";");

                                lStrBuilder.Append(value);
                            }
                            iCount++;
                        }
                        lDict.Add(property.PropertyName, lStrBuilder.ToString());
                    }
                    else
                    {
                        lDict.Add(property.PropertyName, property.Value.ToString());
                    }
                }
                _ExchangeProperties.Add(lDict);
            }
        }

        private void GetExchangeServers(SearchResultCollection src)
        {
            if (src == null)
            {
                _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", "Exchange Server scan failed to return any results.");
                return;
            }

            foreach (SearchResult result in src)
            {
                if (result == null) continue;

                var server = new ExchangeServer();

                using var directoryEntry = result.GetDirectoryEntry();

                if (directoryEntry == null || directoryEntry.Properties == null || directoryEntry.Properties.Count == 0)
                {
                    _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", $"Failed to retreive AD directory entry for: {result.Path}");
                    continue;
                }

                foreach (PropertyValueCollection property in directoryEntry.Properties)
                {
                    if (property == null || property.PropertyName == null) continue;
                    switch (property.PropertyName)
                    {
                        case "cn":
                            server.Name = property.Value?.ToString();
                            break;
                        case "serialNumber":
                            // ref: http://msexchangeteam.com/archive/2014/08/27/455557.aspx
                            server.Version = property.Value?.ToString();
                            break;
                        case "type":
                            server.EditionCode = property.Value?.ToString();
                            break;
                        case "msExchCurrentServerRoles":
                            if (property.Value != null)
                                server.RolesCode = (int)property.Value;
                            break;
                    }
                }

                _logger.LogMessage(LogTo.Console, MessageLevel.Verbose, "WMI_Inventory", $"Found Exchange Server on {server.Name}");

                if (string.IsNullOrEmpty(server.Name))
                    server.Name = $"Unknown";

                _ExchangeServers.Add(server);
            }
        }
    }
}
