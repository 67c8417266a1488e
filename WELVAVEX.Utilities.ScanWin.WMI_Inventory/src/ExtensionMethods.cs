using System;
using System.Collections.Generic;
using System.Linq;

namespace WELVAVEX.Utilities.ScanWin.WMI_Inventory
{
    public static class ExtensionMethods
    {
        public static Common.Model.FileInformation AsFileInformation(this WELVAVEX.Common.WMI.Common.WmiFile file)
        {
            var fileInformation = new Common.Model.FileInformation()
            {
                DateFound = file.DateFound,
                Publisher = file.Publisher,
                Description = file.Description,
                FilePath = file.FilePath,
                FileName = file.FileName,
                FileContents = file.FileContents
            };


            foreach (var fileDecodedContent in file.DecodedContents)
            {
                var newFileDecodedContents = new Common.Model.FileDecodedContents()
                {
                    Product = fileDecodedContent.Product,
                    Version = fileDecodedContent.Version,
                    Description = fileDecodedContent.Description,
                    Serial = fileDecodedContent.Serial,
                    Type = fileDecodedContent.Type,
                    ProductCode = fileDecodedContent.ProductCode,
                    BundleCode = fileDecodedContent.BundleCode,
                    DecodedContentType = fileDecodedContent.DecodedContentType
                };
                fileInformation.DecodedContents.Add(newFileDecodedContents);
            }

            return fileInformation;
        }

        /// <summary>
        /// Value of the registry value of this name among the registry keys found (e.g. the values of one key), null when not found
        /// </summary>
        public static string GetRegKeyValue(this IEnumerable<Common.Model.RegistryKey> registryKeys, string name)
        {
            return registryKeys.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.InvariantCultureIgnoreCase))?.Value;
        }

        public static Common.Model.Enums.SwLogLevel AsLogLevel(this WELVAVEX.Common.WMI.Common.Enums.WmiLogLevel wmiLogLevel)
        {
            return (Common.Model.Enums.SwLogLevel) Enum.Parse(typeof(Common.Model.Enums.SwLogLevel), wmiLogLevel.ToString());
        }

    }
}
