namespace WELVAVEX.Common.WMI.Common
{
    #region Enums

    namespace Enums
    {
        #region Enum - FileDecode
        /// <summary>
        /// Used to drill into the output path of the file that was found and assigned as the MachingObjectPath
        /// </summary>
        public enum FileDecode
        {
            None,
            AutodeskLGS,
            AutodeskPIT,
            AutodeskInstallerHelper,
            AutodeskSidecar,
            AutodeskOxygen,           
            AutodeskAdskFlexLicFile,
            AutodeskAdlmXml,
            AutodeskAdlmHtml,
            AutodeskLICPATH,
            SiemensGetCID,
            FlexLMUTIL,
            FlexLMLogLastMention,
            FlexLMClientLicense,
            SiemensTCCV,
            AutodeskGenuineTxt,
            SiemensSyslog,
            AutodeskLoginStateLog,
            AutodeskBinaryCheck,
            AutodeskDeviceIDs,
            FlexLMLicense = FlexLMClientLicense,
            FlexLMLog = FlexLMLogLastMention,
            Text = FlexLMClientLicense, // a licence file read as text: its FlexLM lines are decoded
            Unknown = None
        }
        #endregion

        #region Enum - FindFilesMethod
        /// <summary>
        /// Used to determine the method used to find files.  Currently the best option is WMI due to the 
        /// issues with SMB 1.0 being obsoleted in the near future
        /// </summary>
        public enum FindFilesMethod
        {
            WMI = 0
            , SMB = 1
            , WmiCimDatafileSearch = WMI
            , Decode = WMI
        }
        #endregion

        #region Enum - PackageProcess
        /// <summary>
        /// When a license does not posses a value, especially the Autodesk ProductID, it needs to be identified in an alternative method
        /// </summary>
        public enum PackageProcess
        {
            None,
            PITLookup
        }
        #endregion

        #region Enum - RegHive
        /// <summary>
        /// Enumeration of different registry hives supported by WMI.
        /// </summary>
        public enum RegHive : uint
        {
            [System.ComponentModel.Description("HKEY_CLASSES_ROOT")]
            HKEY_CLASSES_ROOT = 0x80000000,
            [System.ComponentModel.Description("HKEY_CURRENT_USER")]
            HKEY_CURRENT_USER = 0x80000001,
            [System.ComponentModel.Description("HKEY_LOCAL_MACHINE")]
            HKEY_LOCAL_MACHINE = 0x80000002,
            [System.ComponentModel.Description("HKEY_USERS")]
            HKEY_USERS = 0x80000003,
            [System.ComponentModel.Description("HKEY_CURRENT_CONFIG")]
            HKEY_CURRENT_CONFIG = 0x80000005
        }
        #endregion

        #region Enum - RegDecode
        /// <summary>
        /// Used to drill into the output values of special registry variables.  These values can combine the registry key and value(s) to create a displayed output
        /// </summary>
        public enum RegDecode
        {
            None,
            AutodeskLicenseMode,
            AutodeskNetworkType,
            FlexLmBorrowValue,
            FlexLmBorrowName
        }
        #endregion

        #region Enum - RegType
        /// <summary>
        /// Enumeration of different data types for a registry value (REG_*).
        /// </summary>
        public enum RegType
        {
            REG_SZ = 1
            , REG_EXPAND_SZ = 2
            , REG_BINARY = 3
            , REG_DWORD = 4
            , REG_MULTI_SZ = 7
            , Unknown = -1
        }
        #endregion

        #region Enum - SiemensCidType
        /// <summary>
        /// Used to determine the method used to find Siemens CID's
        /// </summary>
        public enum SiemensCidType
        {
            Composite = 0
            , Composite2 = 1
        }
        #endregion

        #region Enum - SpecialFolder
        /// <summary>
        /// Enumeration of commonly used directories in Windows.
        /// </summary>
        public enum SpecialFolder
        {
            CommonDesktop
            , CommonStartMenu
            , CommonVideo
            , CommonPictures
            , CommonPrograms
            , CommonMusic
            , CommonAdministrativeTools
            , CommonStartup
            , CommonDocuments
            , OEMLinks
            , CommonTemplates
            , CommonAppData
            , UsersRoot
        }
        #endregion

        #region Enum - WmiLogLevel
        /// <summary>
        /// Represents severity of a log event.
        /// </summary>
        public enum WmiLogLevel
        {
            Error
            , Warning
            , Information
        }
        #endregion

        #region Enum - WmiReturnCode
        /// <summary>
        /// Enumeration of return status codes from WMI methods.
        /// </summary>
        public enum WmiReturnCode
        {
            AccessDenied = 2
            , AlreadyExists = 11
            , ClassHasChildren = 8
            , ClassHasInstances = 9
            , ContinuationOnErrorNotSupported = 26
            , Failed = 1
            , FilteredEnumerationNotSupported = 25
            , InvalidClass = 5
            , InvalidEnumerationContext = 21
            , InvalidNamespace = 3
            , InvalidOperationTimeout = 22
            , InvalidParameter = 4
            , InvalidQuery = 15
            , InvalidSuperClass = 10
            , MethodNotAvailable = 16
            , MethodNotFound = 17
            , NamespaceNotEmpty = 20
            , NoSuchProperty = 12
            , NotFound = 6
            , NotSupported = 7
            , Ok = 0
            , PullCannotBeAbandoned = 24
            , PullHasBeenAbandoned = 23
            , QueryLanguageNotSupported = 14
            , ServerIsShuttingDown = 28
            , ServerLimitsExceeded = 27
            , TypeMismatch = 13
        }
        #endregion
    }

    #endregion
}
