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
                using var entry = new DirectoryEntry(string.Format("LDAP://{0}/rootDSE", dn));
                if (!string.IsNullOrEmpty(_options.UserName))
                {
                    entry.Username = _options.UserName;
                    entry.Password = _options.Password;
                }

                // create the LDAP call to find servers in the configuration naming context.
                using var entry2 = new DirectoryEntry(string.Format("LDAP://{0}/{1}", dn,
                    entry.Properties["configurationNamingContext"].Value.ToString()));
                if (!string.IsNullOrEmpty(_options.UserName))
                {
                    entry2.Username = _options.UserName;
                    entry2.Password = _options.Password;
                }

                // add the search filter for Exchange servers
                using var searcher = new DirectorySearcher(entry2,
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
            foreach (SearchResult entry in src)
            {
                var lDict = new Dictionary<string, string>();
                foreach (PropertyValueCollection o in entry.GetDirectoryEntry().Properties)
                {
                    // flatten values if a list is found
                    if (o.Value.GetType().IsArrayOf<object>())
                    {
                        var lStrBuilder = new StringBuilder();
                        var iCount = 0;
                        foreach (var o2 in o.Value as object[])
                        {
                            if (o2 != null && !string.IsNullOrEmpty(o2.ToString()))
                            {
                                if (iCount > 0)
                                    lStrBuilder.Append(";");

                                lStrBuilder.Append(o2);
                            }
                            iCount++;
                        }
                        lDict.Add(o.PropertyName, lStrBuilder.ToString());
                    }
                    else
                    {
                        lDict.Add(o.PropertyName, o.Value.ToString());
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

            foreach (SearchResult _de in src)
            {
                if (_de == null) continue;

                var _E = new ExchangeServer();

                using var _DE = _de.GetDirectoryEntry();

                if (_DE == null || _DE.Properties == null || _DE.Properties.Count == 0)
                {
                    _logger.LogMessage(LogTo.Console, MessageLevel.Warning, "WMI_Inventory", $"Failed to retreive AD directory entry for: {_de.Path}");
                    continue;
                }

                foreach (PropertyValueCollection _ in _DE.Properties)
                {
                    if (_ == null || _.PropertyName == null) continue;
                    switch (_.PropertyName)
                    {
                        case "cn":
                            _E.Name = _.Value?.ToString();
                            break;
                        case "serialNumber":
                            // ref: http://msexchangeteam.com/archive/2014/08/27/455557.aspx
                            _E.Version = _.Value?.ToString();
                            break;
                        case "type":
                            _E.EditionCode = _.Value?.ToString();
                            break;
                        case "msExchCurrentServerRoles":
                            if (_.Value != null)
                                _E.RolesCode = (int)_.Value;
                            break;
                    }
                }

                _logger.LogMessage(LogTo.Console, MessageLevel.Verbose, "WMI_Inventory", $"Found Exchange Server on {_E.Name}");

                if (string.IsNullOrEmpty(_E.Name))
                    _E.Name = $"Unknown";

                _ExchangeServers.Add(_E);
            }
        }
    }
}
