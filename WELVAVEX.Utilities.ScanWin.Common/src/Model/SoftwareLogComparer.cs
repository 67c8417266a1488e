using System;
using System.Collections.Generic;
using WELVAVEX.Common.Utilities.Helpers;

namespace WELVAVEX.Utilities.ScanWin.Common.Model
{
    public class SoftwareLogComparer : IEqualityComparer<SoftwareLog>
    {
        public bool Equals(SoftwareLog x, SoftwareLog y)
        {
            if (x == null && y == null)
                return true;
            if (x == null || y == null)
                return false;
            if (string.Equals(x.Publisher, y.Publisher, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(x.Product, y.Product, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(x.Version, y.Version, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(x.User, y.User, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(x.Action, y.Action, StringComparison.InvariantCultureIgnoreCase))
                 return true;
            return false;
        }
        public int GetHashCode(SoftwareLog obj)
        {
            return ClassHelper.QuickHashCode(obj.Publisher, obj.Product, obj.Version, obj.User, obj.Action);
        }
    }
}
