/*
 * Holds constants for work with the locate library: result codes, bounds and keywords for device
 * init information, and the logging levels and module names.
 */
using System;

namespace VocomDevices.LocateDllApi.Constants {
    /// <summary>
    /// Return codes of locate calls. 0 is success, each other value from 1 to 9 names one failure,
    /// and no two codes share a value.
    /// </summary>
    internal class LocateAPIResults {
        public const Int32 ResultSuccess = (0);
        public const Int32 ResultError = (1);
        public const Int32 ResultUpdateInProgress = (2);
        public const Int32 ResultDeviceNotFound = (3);
        public const Int32 ResultDeviceNotConnected = (4);
        public const Int32 ResultDeviceIsLocked = (5);
        public const Int32 ResultDeviceNotLocked = (6);
        public const Int32 ResultBufferToSmall = (7);
        public const Int32 ResultModuleVersionUnknown = (8);
        public const Int32 ResultFunctionNotSupported = (9);
    }

    internal class DeviceInitInformationDefines {
        /// <summary>
        /// Lowest and highest information block IDs, typed UInt32 to match
        /// InitInformationItem.SectionID.
        /// </summary>
        public const UInt32 MinIDInformationBlock = 1;
        public const UInt32 MaxIDInformationBlock = 8;
        public const String InformationObjectAny = "ANY";
        public const String InformationObjectNo = "NO";
    }

    public class VocomLoggingDefines {
        /// <summary>
        /// Levels rise in severity from ALL_LEVEL = 0. OFF is last. The member name is the text
        /// that SetLogLevel hands to the locate library, so no two members share a value.
        /// </summary>
        public enum VocomLoggingLevelEnum { ALL_LEVEL = 0, INFO_LEVEL, WARN, ERROR_LEVEL, OFF }
        public const String Modul_J2534 = "J2534";
        public const String Modul_J2534_1 = "J2534-1";
        public const String Modul_RP1210C = "RP1210C";
        public const String Modul_VocomConfiguration = "VocomConfiguration";
        public const String Modul_VocomLocate = "VocomLocate";
        public const String Modul_VocomService = "VocomService";
        public const String Modul__StreamSize = "_StreamSize";
        public const String StreamSize_Infinite = "INFINITE";
    }
}
