using System;
using System.Linq;
using WELVAVEX.Common.WMI.Common;
using WELVAVEX.Common.WMI.Common.Enums;
using WELVAVEX.Common.WMI.WmiDecoder;
using Xunit;

namespace ScanWin.Tests
{
    public class DecoderTests
    {
        private const string FLEXLM_LICENSE =
            "# Autodesk network licence\r\n" +
            "SERVER lic01 0A1B2C3D4E5F 27000\r\n" +
            "SERVER lic02 FLEXID=9-1a2b3c4d\r\n" +
            "USE_SERVER\r\n" +
            "VENDOR adskflex port=2080\r\n" +
            "INCREMENT 87545ACD_2024_0F adskflex 1.000 31-dec-2025 25 \\\r\n" +
            "\tVENDOR_STRING=\"commercial:extendable\" BORROW=4320 \\\r\n" +
            "\tSUPERSEDE DUP_GROUP=UH SN=123-45678901 SIGN=\"1E6E 4B61\"\r\n" +
            "FEATURE nx_base ugslmd 2024.0 permanent uncounted HOSTID=0A1B2C3D4E5F SIGN=0\r\n";

        private const string INSTALLER_HELPER =
            "[ { \"feature_id\": \"MAYA\", \"def_prod_key\": \"657P1\", \"def_prod_ver\": \"2024.0.0.F\", " +
            "\"sel_prod_key\": \"657P1\", \"sel_prod_ver\": \"2024.0.0.F\", \"supported_lic_methods\": [2, 1, 4], " +
            "\"serial_number_sa\": \"000-00000000\", \"serial_number_nw\": \"123-45678901\", " +
            "\"def_prod_code\": \"MAYA\", \"sel_prod_code\": \"MAYA\" } ]";

        private static WmiFile File(FileDecode decode, object contents, bool clear = false)
        {
            return new WmiFile(Guid.NewGuid(), "Autodesk", "Test", @"C:\Test\", "test.lic", true, false, decode, clear) { FileContents = contents };
        }

        [Fact]
        public void FlexLmLicense_Decoded_IntoScanFlexLmDescriptions()
        {
            var files = new WmiFiles();
            files.Files.Add(File(FileDecode.FlexLMLicense, FLEXLM_LICENSE, true));

            new Decoder().DecodeFiles(files);

            var decoded = files.Files[0].DecodedContents;
            Assert.All(decoded, x => Assert.Equal("FlexLMLicense", x.DecodedContentType));
            string Product(string description) => string.Join(",", decoded.Where(x => x.Description == description).Select(x => x.Product));
            Assert.Equal("27000@lic01,lic02", Product("LicenseServer"));
            Assert.Equal("0A1B2C3D4E5F", Product("ServerHostID"));
            Assert.Equal("FLEXID=9-1a2b3c4d", Product("HardwareKeyID"));
            Assert.Equal("adskflex,ugslmd", Product("VendorDaemon"));
            Assert.Equal("123-45678901", Product("SerialNumber"));
            Assert.Equal("31-dec-2025,permanent", Product("LicenseExpiry"));
            Assert.Equal("0A1B2C3D4E5F", Product("NodeLockedHostID"));
            var feature = decoded.First(x => x.Description == "Feature");
            Assert.Equal(("87545ACD_2024_0F", "1.000", "INCREMENT", "123-45678901"), (feature.Product, feature.Version, feature.Type, feature.Serial));
            Assert.Null(files.Files[0].FileContents);
        }

        [Fact]
        public void InstallerHelper_Utf16Output_DecodedIntoSerialNumberFields()
        {
            var file = File(FileDecode.AutodeskInstallerHelper, System.Text.Encoding.Unicode.GetPreamble().Concat(System.Text.Encoding.Unicode.GetBytes(INSTALLER_HELPER)).ToArray());

            new Decoder().DecodeFile(file);

            var decoded = Assert.Single(file.DecodedContents);
            Assert.Equal(("AutodeskInstallerHelper", "MAYA", "2024.0.0.F", "657P1", "123-45678901"),
                (decoded.DecodedContentType, decoded.Product, decoded.Version, decoded.ProductCode, decoded.Serial));
        }

        [Theory]
        [InlineData(FileDecode.AutodeskInstallerHelper, "AdskLicensingInstHelper: [ { \"feature_id\": ")]
        [InlineData(FileDecode.AutodeskInstallerHelper, "Error: no products")]
        [InlineData(FileDecode.FlexLMLicense, "10:01:02 (lmgrd) FLEXnet Licensing started\nSERVERS: none\n")]
        [InlineData(FileDecode.AutodeskLGS, INSTALLER_HELPER)]
        public void Decode_UnreadableOrUndocumentedContents_StayUndecoded(FileDecode decode, string contents)
        {
            var file = File(decode, contents);

            new Decoder().DecodeFile(file);

            Assert.Empty(file.DecodedContents);
            Assert.Equal(contents, file.FileContents);
        }

        [Theory]
        [InlineData("27000@lic01", "Single License Server")]
        [InlineData("@lic01;@lic02", "Distributed License Server")]
        [InlineData("27000@a,27000@b,27000@c", "Redundant License Server")]
        [InlineData(@"C:\Licences\adsk.lic", @"C:\Licences\adsk.lic")]
        public void DecodeRegResultItemValue_AutodeskNetworkType_GivesServerModel(string value, string expected)
        {
            var item = new RegResultItem("ADSKFLEX_LICENSE_FILE", "NetworkType", value);

            item.DecodeRegResultItemValue(RegDecode.AutodeskNetworkType);

            Assert.Equal(expected, item.Value);
        }
    }
}
