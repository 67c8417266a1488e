using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    /// <summary>
    /// Builds the regular expressions that read the MsiInstaller install (1033) and uninstall (1034) event messages, e.g.
    /// "Windows Installer removed the product. Product Name: X. Product Version: 1.0. Product Language: 1033. Manufacturer: Y. Removal success or error status: 0."
    /// The event message is written in the language of the computer, hence one set of field names per language.
    /// </summary>
    public sealed class UninstallRegexBuilder
    {
        #region Private Members

        private static readonly object _lock = new object();
        private static UninstallRegexBuilder _instance;

        // the last sentence of the message: "Installation success or error status: 0." / "Removal success or error status: 1603."
        private const string STATUS_PATTERN = @"\.\s+[^:]+?\s?:\s*-?\d+\.?\s*$";

        private readonly List<UninstallLanguage> _languages = new List<UninstallLanguage>
        {
            new UninstallLanguage
            {
                Language = "English",
                Action = @"Windows Installer (?:installed|removed) the product",
                Product = "Product Name",
                Version = "Product Version",
                LanguageCode = "Product Language",
                Manufacturer = "Manufacturer"
            },
            new UninstallLanguage
            {
                Language = "German",
                Action = @"Windows Installer hat das Produkt (?:installiert|entfernt)",
                Product = "Produktname",
                Version = "Produktversion",
                LanguageCode = "Produktsprache",
                Manufacturer = "Hersteller"
            },
            new UninstallLanguage
            {
                Language = "French",
                Action = @"Windows Installer a (?:install\w+|supprim\w+) le produit",
                Product = "Nom du produit",
                Version = "Version du produit",
                LanguageCode = "Langue du produit",
                Manufacturer = "Fabricant"
            },
            new UninstallLanguage
            {
                Language = "Spanish",
                Action = @"Windows Installer (?:instal\w+|quit\w+) el producto",
                Product = "Nombre del producto",
                Version = @"Versi\w+n del producto",
                LanguageCode = "Idioma del producto",
                Manufacturer = "Fabricante"
            }
        };

        #endregion

        #region Public Properties

        public static UninstallRegexBuilder Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                        _instance = new UninstallRegexBuilder();

                    return _instance;
                }
            }
        }

        /// <summary>
        /// Product, Version and Manufacturer of a message that names its manufacturer
        /// </summary>
        public string UninstallRegex { get; private set; }

        /// <summary>
        /// Product and Version of a message whose manufacturer is blank
        /// </summary>
        public string UninstallRegexNoManufacturer { get; private set; }

        /// <summary>
        /// Matches a message whose manufacturer field is not blank
        /// </summary>
        public string ManufacturerRegex { get; private set; }

        #endregion

        #region Constructor

        private UninstallRegexBuilder()
        {
            UninstallRegex = "(?:" + string.Join("|", _languages.Select(BuildUninstallRegex)) + ")";
            UninstallRegexNoManufacturer = "(?:" + string.Join("|", _languages.Select(BuildUninstallRegexNoManufacturer)) + ")";
            ManufacturerRegex = "(?:" + string.Join("|", _languages.Select(BuildManufacturerRegex)) + ")";
        }

        #endregion

        #region Private Methods

        private static string BuildUninstallRegex(UninstallLanguage language)
        {
            return BuildUninstallRegexNoManufacturer(language)
                + @"\s?:\s*\d*\.\s+" + language.Manufacturer + @"\s?:\s*(?<Manufacturer>.+?)" + STATUS_PATTERN;
        }

        private static string BuildUninstallRegexNoManufacturer(UninstallLanguage language)
        {
            return language.Action + @"\.\s+"
                + language.Product + @"\s?:\s*(?<Product>.+?)\.\s+"
                + language.Version + @"\s?:\s*(?<Version>.*?)\.\s+"
                + language.LanguageCode;
        }

        private static string BuildManufacturerRegex(UninstallLanguage language)
        {
            return language.LanguageCode + @"\s?:\s*\d*\.\s+" + language.Manufacturer + @"\s?:\s*[^\s.]";
        }

        #endregion
    }
}
