using WELVAVEX.Common.Utilities.Helpers;
using Xunit;

namespace ScanWin.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void Arguments_ReadsSwitchesQuotedValuesAndFlags()
        {
            // an lmgrd command line as Scan_FlexLM hands it over
            var arguments = new Arguments("T \"C:\\Program Files\\lmgrd.exe\" -c \"C:\\Flex LM\\license.dat\" /l:C:\\flex.log -z");

            Assert.Equal("C:\\Flex LM\\license.dat", arguments.First("c"));
            Assert.Equal("C:\\flex.log", arguments.First("L"));
            Assert.True(arguments.Exists("z"));
            Assert.Null(arguments.First("z"));
            Assert.False(arguments.Exists("T"));
            Assert.False(arguments.Exists("x"));
        }

        [Fact]
        public void IsVirtual_TellsVirtualMachinesFromPhysical()
        {
            Assert.Equal((true, "VMware"), DeviceHelper.IsVirtual("VMware, Inc.", "VMware7,1", "VMware-56 4d 1a"));
            Assert.Equal((true, "Hyper-V"), DeviceHelper.IsVirtual("Microsoft Corporation", "Virtual Machine", "0000-0017-4242"));
            Assert.Equal((false, null), DeviceHelper.IsVirtual("Microsoft Corporation", "Surface Pro 7", "012345678957"));
        }

        [Fact]
        public void GetDomainFromDn_JoinsDomainComponents()
        {
            Assert.Equal("corp.example", "CN=PC1,OU=Sales,DC=corp,DC=example".GetDomainFromDn());
        }
    }
}
