using System;
using System.Collections.Generic;
using WELVAVEX.Common.Utilities.Helpers;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class SoftwareInstallComparer : IEqualityComparer<SoftwareInstall>
    {
        public bool Equals(SoftwareInstall x, SoftwareInstall y)
        {
            if (x == null && y == null)
                return true;
            if (x == null || y == null)
                return false;
            return string.Equals(x.Publisher, y.Publisher, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(x.Product, y.Product, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(x.Version, y.Version, StringComparison.InvariantCultureIgnoreCase) &&
                x.InstallDate == y.InstallDate &&
                string.Equals(x.InstallPath, y.InstallPath, StringComparison.InvariantCultureIgnoreCase);
        }
        public int GetHashCode(SoftwareInstall obj)
        {
            return ClassHelper.QuickHashCode(obj.Publisher, obj.Product, obj.Version, obj.InstallDate, obj.InstallPath);
        }
    }
}
