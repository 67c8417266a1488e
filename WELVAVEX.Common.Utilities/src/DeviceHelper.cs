using System;

namespace WELVAVEX.Common.Utilities.Helpers
{
    public static class DeviceHelper
    {
        #region Virtualisation Signatures
        // what Win32_ComputerSystem (Manufacturer, Model) and Win32_BIOS (SerialNumber) report on a virtual machine:
        // { virtualisation type, text in the make, text in the model, start of the serial number }
        private static readonly string[][] VirtualSignatures = new[]
        {
            new[] { "VMware", "VMware", "VMware", "VMware-" },
            new[] { "Hyper-V", null, "Virtual Machine", null },
            new[] { "VirtualBox", "innotek", "VirtualBox", "VirtualBox-" },
            new[] { "Parallels", "Parallels", "Parallels", "Parallels-" },
            new[] { "Xen", "Xen", "HVM domU", null },
            new[] { "Amazon EC2", "Amazon EC2", null, "ec2" },
            new[] { "Google Compute Engine", null, "Google Compute Engine", "GoogleCloud-" },
            new[] { "Nutanix AHV", null, "AHV", null },
            new[] { "OpenStack", "OpenStack", "OpenStack", null },
            new[] { "oVirt", "oVirt", "oVirt", null },
            new[] { "KVM", "Red Hat", "KVM", null },
            new[] { "KVM", null, "KVM", null },
            new[] { "QEMU", "QEMU", "QEMU", null },
            new[] { "Bochs", "Bochs", "Bochs", null },
        };
        #endregion

        #region Is Virtual
        /// <summary>
        /// Tells a virtual machine and its type from the make, model and BIOS serial number.
        /// A device with none of the known signatures is physical; with nothing reported at all, it is unknown (null).
        /// </summary>
        public static (bool? IsVirtual, string VirtualisationType) IsVirtual(string make, string model, string serial)
        {
            if (string.IsNullOrWhiteSpace(make) && string.IsNullOrWhiteSpace(model) && string.IsNullOrWhiteSpace(serial))
            {
                return (null, null);
            }

            foreach (var signature in VirtualSignatures)
            {
                var isMake = signature[1] != null && Has(make, signature[1]);
                var isModel = signature[2] != null && Has(model, signature[2]);
                var isSerial = signature[3] != null && serial != null 
                    && serial.Trim().StartsWith(signature[3], StringComparison.InvariantCultureIgnoreCase);

                // Hyper-V's model "Virtual Machine" is only Hyper-V when Microsoft makes it
                if (signature[0] == "Hyper-V")
                {
                    isModel = isModel && Has(make, "Microsoft");
                }

                if (isMake || isModel || isSerial)
                {
                    return (true, signature[0]);
                }
            }

            return (false, null);
        }

        private static bool Has(string value, string text)
        {
            return value != null && value.Contains(text, StringComparison.InvariantCultureIgnoreCase);
        }
        #endregion
    }
}
