using System;
using System.Collections.Generic;

namespace WELVAVEX.Common.Prefetch
{
    /// <summary>
    /// Tells Windows' own executables (running processes and prefetch entries) from applications.
    /// </summary>
    public class PrefetchFilter
    {
        public static PrefetchFilter Instance { get; } = new PrefetchFilter();

        // executables of Windows itself, also those outside System32 (Windows, SysWOW64, SystemApps, Defender, .NET)
        private readonly HashSet<string> windowsFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "applicationframehost.exe", "audiodg.exe", "backgroundtaskhost.exe", "bfsvc.exe", "cleanmgr.exe", "cmd.exe",
            "compattelrunner.exe", "conhost.exe", "consent.exe", "csrss.exe", "ctfmon.exe", "dashost.exe", "defrag.exe",
            "dllhost.exe", "dwm.exe", "explorer.exe", "fontdrvhost.exe", "helppane.exe", "hh.exe", "lockapp.exe",
            "logonui.exe", "lsaiso.exe", "lsass.exe", "mmc.exe", "mobsync.exe", "mpcmdrun.exe", "mrt.exe", "mscorsvw.exe",
            "msdtc.exe", "msiexec.exe", "msmpeng.exe", "ngen.exe", "ngentask.exe", "nissrv.exe", "notepad.exe", "ntosboot",
            "powershell.exe", "regedit.exe", "rundll32.exe", "runtimebroker.exe", "searchapp.exe", "searchfilterhost.exe",
            "searchhost.exe", "searchindexer.exe", "searchprotocolhost.exe", "searchui.exe", "securityhealthservice.exe",
            "securityhealthsystray.exe", "services.exe", "shellexperiencehost.exe", "sihost.exe", "smartscreen.exe",
            "smss.exe", "splwow64.exe", "spoolsv.exe", "sppextcomobj.exe", "sppsvc.exe", "startmenuexperiencehost.exe",
            "svchost.exe", "systemsettings.exe", "systemsettingsbroker.exe", "taskeng.exe", "taskhost.exe", "taskhostw.exe",
            "taskmgr.exe", "textinputhost.exe", "tiworker.exe", "trustedinstaller.exe", "unsecapp.exe", "userinit.exe",
            "vssvc.exe", "werfault.exe", "wermgr.exe", "wininit.exe", "winlogon.exe", "wlanext.exe", "wmiadap.exe",
            "wmiprvse.exe", "write.exe", "wuauclt.exe"
        };

        private PrefetchFilter()
        {
        }

        /// <summary>
        /// False for an executable of Windows itself (a name, or a Windows path whose last part is checked), true otherwise.
        /// </summary>
        public bool CheckFile(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return false;

            return !windowsFiles.Contains(fileName.Substring(fileName.LastIndexOf('\\') + 1).Trim());
        }
    }
}
