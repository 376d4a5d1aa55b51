/*
 * Reads and writes the application's settings as Windows registry values and exposes each one as a
 * typed static property with a built-in default. Machine-wide values come from a key under
 * HKEY_LOCAL_MACHINE, while per-session values such as the language, the preferred device and the
 * auto-connect and push flags live under HKEY_CURRENT_USER, and a client id is read from a
 * separate machine key. Every property read goes through GetValue, which returns the default on a
 * missing key or value, a wrong type or an exception, and logs each such failure only once per
 * caller and value name. Writes go through SetValue, which logs and rethrows, or through
 * UpdateValue, which writes only a value that already exists; no value is cached, so each property
 * access queries the registry again.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using LorreLor.Data;
using LorreLor.Logging;

namespace LorreLor.Settings
{
  public static class Vocom2Registry
  {
    /// <summary>
    /// Bit values of the stored SetConfigDefaults setting; ALL currently equals USB, so 1 is the
    /// only meaningful bit and 0 means none.
    /// </summary>
    [Flags]
    public enum SetConfigDefaultsValues
    {
      NONE = 0,
      USB = 1,
      ALL = USB
    }
    /// <summary>
    /// Machine-wide key read by most properties below.
    /// </summary>
    const string registryVocom2 = @"HKEY_LOCAL_MACHINE\SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II";
    // Incorrect variant; but values must be stored in sessions right now and that should happen at the user path.
    const string registryRoamingVocom2 = @"HKEY_CURRENT_USER\SOFTWARE\TALRIRIX I+ME GmbH\VOCOM II";
    const string registryTechTool = @"HKEY_LOCAL_MACHINE\SOFTWARE\TORRONIX\SafeClient";
    const string registryKeyLocateDll = "Locate Dll";
    const string registryKeyConfigDll = "Config Dll";
    const string registryKeyFirmwareFile = "Firmware File";
    const string registryKeySecureFirmwareFile = "Secure Firmware File";
    const string registryKeyFirmwareVersion = "Firmware Version";
    const string registryKeyInstallVersion = "Install Version";
    public const string defaultInstallVersion = "0.0.0.0";
    const string registryKeyInstallFolder = "Install Folder";
    const string registryKeyWLANResponseValidTime = "WLANResponseValidTime";
    const string registryKeyUSBResponseValidTime = "USBResponseValidTime";
    const string registryKeyIdleHysteresisTime = "IdleHysteresisTime";
    const string registryKeyMonitorHysteresisTime = "MonitorHysteresisTime";
    const string registryKeyTimeAfterReboot = "TimeAfterReboot";
    const string registryKeyDeviceListUpdateTime = "DeviceListUpdateTime";
    /// <summary>
    /// Defaults for the timing values below; each is returned whenever the registry value is
    /// missing or is not a DWORD.
    /// </summary>
    const int defaultDeviceListUpdateTime = 500;
    const int defaultWLANResponseValidTime = 0;
    const int defaultUSBResponseValidTime = 0;
    const int defaultIdleHysteresisTime = 5000;
    const int defaultMonitorHysteresisTime = 5000;
    const int defaultTimeAfterReboot = 100000;
    const string registryKeyFirmwareUpdateCheck = "Firmware Update Check";
    const string registryKeyModalFirmwareUpdateNotification = "Modal Firmware Update Notification";
    const string registryKeyConfigDisableWlanSettings = "ConfigDisableWLANSettings";
    const string registryKeyConfigDisableSelfTestMenu = "ConfigDisableSelfTestMenu";
    const string registryKeyFirmwareUpdateCheckConfirmationCount = "FirmwareUpdateCheckConfirmationCount";
    const string registryKeyPairingCheckDisable = "PairingCheckDisable";
    const string registryKeyGatherLogMinFiles = "GatherLogMinFiles";
    const string registryKeyGatherLogDays = "GatherLogDays";
    /// <summary>
    /// For the Disable-named values, 0 means the feature is enabled; the properties below invert
    /// them.
    /// </summary>
    const int defaultFirmwareUpdateCheck = 1;
    const int defaultModalFirmwareUpdateNotification = 1;
    const int defaultConfigDisableWlanSettings = 0;
    const int defaultConfigDisableSelfTestMenu = 1;
    const int defaultFirmwareUpdateCheckConfirmationCount = 4;
    const int defaultPairingCheckDisable = 0;
    const int defaultGatherLogMinFiles = 2;
    const int defaultGatherLogDays = 2;
    const string registryKeyTortaLinLanguage = "TortaLin Language";
    const string defaultTortaLinLanguage = "en-US";
    const string registryKeyTechToolClientId = "SAFE_CLIENT_ID";
    /// <summary>
    /// Marks "no client id"; TechToolClientId maps it to null.
    /// </summary>
    const int defaultTechToolClientId = -1;
    const string registryKeyPreferredDeviceSerialNumber = "PreferredDeviceSerialNumber";
    const int defaultPreferredDeviceSerialNumber = 0;
    const string registryKeyPreferredWiFiAdapter = "PreferredWiFiAdapter";
    const string registryKeyPreferredDeviceAPSSID = "PreferredDeviceAPSSID";
    const string registryKeyPreferredDeviceAPPassword = "PreferredDeviceAPPassword";
    const string registryKeyDisablePreferredDeviceAPProtection = "DisablePreferredDeviceAPProtection";
    const string registryKeyIsAutoconnectEnabled = "IsAutoconnectEnabled";
    const string registryKeyDisablePushNotification = "DisablePushNotification";
    const int defaultIsAutoconnectEnabled = 1;
    const int defaultDisablePushNotification = 0;
    const string registryKeySetConfigDefaults = "SetConfigDefaults";
    const string registryKeyNdisIPv4Disable = "NdisIPv4Disable";
    /// <summary>
    /// Empty strings mean "not set"; PreferredWiFiAdapter turns an empty string into Guid.Empty.
    /// </summary>
    const string defaultPreferredWiFiAdapter = "";
    const string defaultPreferredDeviceAPSSID = "";
    const string defaultPreferredDeviceAPPassword = "";
    const int defaultDisablePreferredDeviceAPProtection = 0;
    const SetConfigDefaultsValues defaultSetConfigDefaults = SetConfigDefaultsValues.USB;
    const NdisIPv4DisableFlags defaultNdisIPv4Disable = NdisIPv4DisableFlags.Light;
    const string registryKeyShowNoTestverion = "ShowNoTestVersion";
    const int defaultShowNoTestVersion = 0;
    const string registryKeyVocomApExcellent = "VocomApExcellent";
    const string registryKeyVocomApGood = "VocomApGood";
    const string registryKeyVocomApReasonable = "VocomApReasonable";
    const int defaultVocomApExcellent = 90;
    const int defaultVocomApGood = 70;
    const int defaultVocomApReasonable = 50;

    /// <summary>
    /// A typed null string, so GetValue&lt;string&gt; can be given null as an explicit default and
    /// Registry.GetValue in CheckValueExists receives null as its fallback.
    /// </summary>
    const string NULL = null;

    /// <summary>
    /// Keys of the form "caller::GetValue('name')" already reported, so each failing read is logged
    /// once per process; the lists are created on first use.
    /// </summary>
    private static IList<string> warnings;
    private static IList<string> errors;

    public static string LocateDll
    {
      get
      {
        // No default is given, so a missing value returns null and logs one warning.
        return GetValue<string>(registryVocom2, registryKeyLocateDll);
      }
    }

    public static string ConfigDll
    {
      get
      {
        return GetValue<string>(registryVocom2, registryKeyConfigDll);
      }
    }

    public static string FirmwareFile
    {
      get
      {
        return GetValue<string>(registryVocom2, registryKeyFirmwareFile);
      }
    }

    public static string SecureFirmwareFile
    {
      get
      {
        return GetValue<string>(registryVocom2, registryKeySecureFirmwareFile);
      }
    }

    public static string FirmwareVersion
    {
      get
      {
        return GetValue<string>(registryVocom2, registryKeyFirmwareVersion);
      }
    }

    public static string InstallVersion
    {
      get
      {
        return GetValue<string>(registryVocom2, registryKeyInstallVersion, defaultInstallVersion);
      }
    }

    public static string InstallFolder
    {
      get
      {
        // Passing NULL makes the null default explicit; a missing folder returns null and logs one
        // warning.
        return GetValue<string>(registryVocom2, registryKeyInstallFolder, NULL);
      }
    }

    public static int WLANResponseValidTime
    {
      get
      {
        // The value name is passed as the caller, so the once-only log key reads
        // "WLANResponseValidTime::GetValue('WLANResponseValidTime')".
        return GetValue<int>(registryVocom2, registryKeyWLANResponseValidTime, defaultWLANResponseValidTime, registryKeyWLANResponseValidTime);
      }
    }

    public static int USBResponseValidTime
    {
      get
      {
        return GetValue<int>(registryVocom2, registryKeyUSBResponseValidTime, defaultUSBResponseValidTime, registryKeyUSBResponseValidTime);
      }
    }
    public static int IdleHysteresisTime
    {
      get
      {
        return GetValue<int>(registryVocom2, registryKeyIdleHysteresisTime, defaultIdleHysteresisTime, registryKeyIdleHysteresisTime);
      }
    }

    public static int MonitorHysteresisTime
    {
      get
      {
        return GetValue<int>(registryVocom2, registryKeyMonitorHysteresisTime, defaultMonitorHysteresisTime, registryKeyMonitorHysteresisTime);
      }
    }

    public static int TimeAfterReboot
    {
      get
      {
        return GetValue<int>(registryVocom2, registryKeyTimeAfterReboot, defaultTimeAfterReboot, registryKeyTimeAfterReboot);
      }
    }

    public static int DeviceListUpdateTime
    {
      get
      {
        return GetValue<int>(registryVocom2, registryKeyDeviceListUpdateTime, defaultDeviceListUpdateTime, registryKeyDeviceListUpdateTime);
      }
    }

    public static bool IsFirmwareUpdateCheckEnabled
    {
      get
      {
        // Any non-zero DWORD counts as enabled, not only 1.
        return GetValue<int>(registryVocom2, registryKeyFirmwareUpdateCheck, defaultFirmwareUpdateCheck) != 0;
      }
    }

    public static bool IsModalFirmwareUpdateNotificationEnabled
    {
      get
      {
        return GetValue<int>(registryVocom2, registryKeyModalFirmwareUpdateNotification, defaultModalFirmwareUpdateNotification) != 0;
      }
    }

    public static bool IsConfigWlanSettingsEnabled
    {
      get
      {
        return GetValue<int>(registryVocom2, registryKeyConfigDisableWlanSettings, defaultConfigDisableWlanSettings) == 0; // value configDisabled and enabled are inverted
      }
    }
    public static bool IsConfigSelfTestMenuEnabled
    {
      get
      {
        // With the default of 1, the self-test menu is disabled unless the value exists and is 0.
        return GetValue<int>(registryVocom2, registryKeyConfigDisableSelfTestMenu, defaultConfigDisableSelfTestMenu) == 0; // value configDisabled and enabled are inverted
      }
    }

    public static int FirmwareUpdateCheckConfirmationCount
    {
      get
      {
        return GetValue<int>(registryVocom2, registryKeyFirmwareUpdateCheckConfirmationCount, defaultFirmwareUpdateCheckConfirmationCount, registryKeyFirmwareUpdateCheckConfirmationCount);
      }
    }

    public static bool IsPairingCheckEnabled
    {
      get
      {
        // Enabled only when the Disable value is 0; a missing value uses the default 0 and so
        // enables the check.
        return GetValue<int>(registryVocom2, registryKeyPairingCheckDisable, defaultPairingCheckDisable) == 0; // value pairingCheckDisabled and pairingCheckEnabled are inverted

      }
    }

    public static int GatherLogMinFiles
    {
      get
      {
        // A stored 0 or negative count means no limit; for example 0 becomes int.MaxValue, while 5
        // stays 5.
        return LimitedOrAll(GetValue<int>(registryVocom2, registryKeyGatherLogMinFiles, defaultGatherLogMinFiles, registryKeyGatherLogMinFiles));
      }
    }

    public static int GatherLogDays
    {
      get
      {
        return LimitedOrAll(GetValue<int>(registryVocom2, registryKeyGatherLogDays, defaultGatherLogDays, registryKeyGatherLogDays));
      }
    }

    /// <summary>
    /// Only exactly 1 turns this on; unlike the other flags, a stored 2 yields false.
    /// </summary>
    public static bool ShowNoTestVersion => 1 == GetValue<int>(registryVocom2, registryKeyShowNoTestverion, defaultShowNoTestVersion, registryKeyShowNoTestverion);

    /// <summary>
    /// Three thresholds read separately; nothing here checks that Excellent is above Good and Good
    /// above Reasonable.
    /// </summary>
    public static int VocomApExcellent => GetValue<int>(registryVocom2, registryKeyVocomApExcellent, defaultVocomApExcellent, registryKeyVocomApExcellent);

    public static int VocomApGood => GetValue<int>(registryVocom2, registryKeyVocomApGood, defaultVocomApGood, registryKeyVocomApGood);

    public static int VocomApReasonable => GetValue<int>(registryVocom2, registryKeyVocomApReasonable, defaultVocomApReasonable, registryKeyVocomApReasonable);

    public static SetConfigDefaultsValues SetConfigDefaults
    {
      get
      {
        int value = GetValue<int>(registryVocom2, registryKeySetConfigDefaults, (int)defaultSetConfigDefaults, registryKeySetConfigDefaults);
        // Any bit outside the known flags makes the whole value fall back to USB: a stored 3 gives
        // 3 & ~1 = 2, which is non-zero, so USB; 0 gives NONE and 1 gives USB.
        return (value & ~(int)(SetConfigDefaultsValues.USB | SetConfigDefaultsValues.ALL)) != 0 ? SetConfigDefaultsValues.USB : (SetConfigDefaultsValues) value;
      }
    }

    public static NdisIPv4DisableFlags NdisIPv4Disable
    {
      get
      {
        int value = GetValue<int>(registryVocom2, registryKeyNdisIPv4Disable, (int)defaultNdisIPv4Disable, registryKeyNdisIPv4Disable);
        // Same masking as SetConfigDefaults: a value with any bit besides Light or Tough is
        // replaced by Light rather than partly honoured.
        return (value & ~(int)(NdisIPv4DisableFlags.Light | NdisIPv4DisableFlags.Tough)) != 0 ? NdisIPv4DisableFlags.Light : (NdisIPv4DisableFlags)value;
      }
    }

    /// <summary>
    /// Return value depending on interface type. Returns false for Variant.Dongle.
    /// </summary>
    public static bool IsNdisIPv4Disable(Variant variant)
    {
      // Reads NdisIPv4Disable from the registry on every call and tests the bit matching the
      // variant.
      switch (variant)
      {
        case Variant.Tough:
          return (NdisIPv4Disable & NdisIPv4DisableFlags.Tough) != 0;
        case Variant.Light:
          return (NdisIPv4Disable & NdisIPv4DisableFlags.Light) != 0;
        default:
          return false;
      }
    }

    // Attention: This registry key value is stored b the *session* languages and so in the
    // user settings.
    public static string TortaLinLanguage
    {
      get
      {
        // Read from the current user's key, falling back to "en-US" when missing.
        return GetValue<string>(registryRoamingVocom2, registryKeyTortaLinLanguage, defaultTortaLinLanguage);
      }
      set
      {
        // UpdateValue writes only if the value already exists under the user key, so setting the
        // language never creates it; the once-only error key then names UpdateValue as the caller.
        UpdateValue<string>(registryRoamingVocom2, registryKeyTortaLinLanguage, value);
      }
    }

    public static string TechToolClientId
    {
      get
      {
        // A value stored as a string rather than a DWORD fails the type check and also yields -1,
        // hence null.
        int value = GetValue<int>(registryTechTool, registryKeyTechToolClientId, defaultTechToolClientId);
        return (value != defaultTechToolClientId) ? value.ToString() : null;
      }
    }

    // Attention: This registry key value is stored b the *session*.
    private static int PreferredDeviceSerialNumber
    {
      get
      {
        return GetValue<int>(registryRoamingVocom2, registryKeyPreferredDeviceSerialNumber, defaultPreferredDeviceSerialNumber, registryKeyPreferredDeviceSerialNumber);
      }
      set
      {
        SetValue(registryRoamingVocom2, registryKeyPreferredDeviceSerialNumber, value, registryKeyPreferredDeviceSerialNumber);
      }
    }

    // Attention: This registry key value is stored b the *session*.
    public static Guid PreferredWiFiAdapter
    {
      get
      {
        String str = GetValue<string>(registryRoamingVocom2, registryKeyPreferredWiFiAdapter, defaultPreferredWiFiAdapter, registryKeyPreferredWiFiAdapter);
        // Blank or unparseable text both give Guid.Empty, so callers cannot tell a missing value
        // from a malformed one.
        return string.IsNullOrWhiteSpace(str) || !Guid.TryParse(str, out Guid value) ? Guid.Empty : value;
      }
      set
      {
        // Guid.Empty is stored as an empty string, which the getter maps back to Guid.Empty.
        SetValue(registryRoamingVocom2, registryKeyPreferredWiFiAdapter, Guid.Empty.Equals(value) ? string.Empty : value.ToString(), registryKeyPreferredWiFiAdapter);
      }
    }

    public static bool IsPreferredDeviceAPProtectionEnabled
    {
      get
      {
        //registryKeyDisablePreferredDeviceAPProtection - Disabled = 1
        return IsAutoConnectEnabled && (GetValue<int>(registryVocom2, registryKeyDisablePreferredDeviceAPProtection, defaultDisablePreferredDeviceAPProtection) == 0);
      }
    }

    // Attention: This registry key value is stored b the *session*.
    private static string PreferredDeviceAPSSID
    {
      get
      {
        return GetValue<string>(registryRoamingVocom2, registryKeyPreferredDeviceAPSSID, defaultPreferredDeviceAPSSID, registryKeyPreferredDeviceAPSSID);
      }
      set
      {
        SetValue(registryRoamingVocom2, registryKeyPreferredDeviceAPSSID, value, registryKeyPreferredDeviceAPSSID);
      }
    }

    // Attention: This registry key value is stored b the *session*.
    private static string PreferredDeviceAPPassword
    {
      get
      {
        return GetValue<string>(registryRoamingVocom2, registryKeyPreferredDeviceAPPassword, defaultPreferredDeviceAPPassword, registryKeyPreferredDeviceAPPassword);
      }
      set
      {
        SetValue(registryRoamingVocom2, registryKeyPreferredDeviceAPPassword, value, registryKeyPreferredDeviceAPPassword);
      }
    }

    public static bool SetPreferredDevice(int preferredSN, string preferredSSID, string preferredPassword, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null, int oldPreferredSN = 0)
    {
      try
      {
        // Only a positive previous serial number is logged as removed; the one-argument overload
        // passes it when the device changes.
        if (oldPreferredSN > 0)
        {
          Logger.Info($"{oldPreferredSN} Removing as preferred device...", nameof(SetPreferredDevice));
        }
        // The log message picks one of three texts: no device for a serial of 0 or less, serial
        // only when no SSID is given, otherwise serial and SSID.
        Logger.Info(
              preferredSN <= 0 ? "Setting no preferred device..." :
              string.IsNullOrWhiteSpace(preferredSSID) ? $"{preferredSN} Setting as preferred device..." :
              $"{preferredSN} Setting as preferred device with SSID <{preferredSSID}>...",
        callerName);
        // SSID and password are kept only as a pair; if either is blank, both are stored empty.
        if (string.IsNullOrWhiteSpace(preferredSSID) || string.IsNullOrWhiteSpace(preferredPassword))
        {
          preferredSSID = string.Empty;
          preferredPassword = string.Empty;
        }

        // Three separate writes; if a later one throws, the earlier ones stay written and the
        // method returns false after logging.
        PreferredDeviceSerialNumber = preferredSN;
        PreferredDeviceAPSSID = preferredSSID;
        PreferredDeviceAPPassword = preferredPassword;
        return true;
      }
      catch (Exception e)
      {
        Logger.Exception($"{preferredSN} SetPreferredDevice failed!", e, callerName);
        return false;
      }
    }

    /// <summary>
    /// Sets the preferred device by serial number alone. The stored SSID and password belong to the
    /// stored device: they are kept while the serial number stays the same, and dropped when it
    /// changes, so another device never inherits them.
    /// </summary>
    public static bool SetPreferredDevice(int preferredSN, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
    {
      // Reads the stored serial, SSID and password first, so the pair is kept only when the serial
      // number is unchanged.
      PreferredDevice current = PreferredDevice;
      // For a new serial the SSID and password are passed as null, which the other overload turns
      // into empty strings, and the old serial is passed for the removal log.
      return current.SerialNumber == preferredSN
        ? SetPreferredDevice(preferredSN, current.Ssid, current.Psk, callerName)
        : SetPreferredDevice(preferredSN, null, null, callerName, current.SerialNumber);
    }

    public static PreferredDevice PreferredDevice
    {
      get
      {
        // Each part is a separate registry read, so a concurrent SetPreferredDevice could be seen
        // half-applied.
        return new PreferredDevice(PreferredDeviceSerialNumber, PreferredDeviceAPSSID, PreferredDeviceAPPassword);
      }
    }

    // Attention: This registry key value is stored b the *session*.
    public static bool IsAutoConnectEnabled
    {
      get
      {
        return GetValue<int>(registryRoamingVocom2, registryKeyIsAutoconnectEnabled, defaultIsAutoconnectEnabled) != 0;
      }
      set
      {
        // Stored as DWORD 1 or 0; the getter treats any non-zero value as enabled.
        SetValue(registryRoamingVocom2, registryKeyIsAutoconnectEnabled, value ? 1 : 0, nameof(IsAutoConnectEnabled));
      }
    }

    // Attention: This registry key value is stored b the *session*.
    public static bool IsPushNotificationEnabled
    {
      get
      {
        return GetValue<int>(registryRoamingVocom2, registryKeyDisablePushNotification, defaultDisablePushNotification) == 0;
      }
      set
      {
        // The stored value is inverted: enabling writes 0 to the Disable value and disabling
        // writes 1.
        SetValue(registryRoamingVocom2, registryKeyDisablePushNotification, value ? 0 : 1, nameof(IsPushNotificationEnabled));
      }
    }

    public static bool IsFirmwareVersionGE(string deviceFirmwareVersion)
    {
      // Compares against the firmware version in the machine key; if that value is missing it is
      // null and the result is false.
      return IsFirmwareVersionGE(deviceFirmwareVersion, FirmwareVersion);
    }

    public static bool IsFirmwareVersionGE(string deviceFirmwareVersion, string expectFirmwareVersion)
    {
      bool isEqual = false;
      // Only the text before the first '-' or '_' is parsed, so "2.3.10-beta" compares as 2.3.10,
      // which is at least "2.3.9".
      char[] firmwareUpgradeSeparator = new char[] { '-', '_' };
      try
      {
        if (!string.IsNullOrEmpty(deviceFirmwareVersion) && !string.IsNullOrEmpty(expectFirmwareVersion)
            && Version.TryParse(deviceFirmwareVersion.Split(firmwareUpgradeSeparator)[0], out Version deviceVersion)
            && Version.TryParse(expectFirmwareVersion.Split(firmwareUpgradeSeparator)[0], out Version expectVersion))
        {
          // System.Version compares numerically per component, and a missing component counts as
          // lower, so "1.2" is less than "1.2.0".
          isEqual = deviceVersion.CompareTo(expectVersion) >= 0;
        }
      }
      catch (Exception e)
      {
        // Any failure leaves the result false and is logged only at debug level.
        Logger.Debug("IsFirmwareVersionGE reports " + e.Message, nameof(IsFirmwareVersionGE));
      }
      return isEqual;
    }

    public static bool IsFirmwareVersionEqual(string deviceFirmwareVersion)
    {
      return IsFirmwareVersionEqual(deviceFirmwareVersion, FirmwareVersion);
    }

    public static bool IsFirmwareVersionEqual(string deviceFirmwareVersion, string expectFirmwareVersion)
    {
      bool isEqual = false;
      try
      {
        // Unlike IsFirmwareVersionGE, no suffix is stripped, so "2.3.10-beta" does not parse and
        // the result is false; null or empty input also gives false.
        if (Version.TryParse(deviceFirmwareVersion, out Version deviceVersion)
            && Version.TryParse(expectFirmwareVersion, out Version expectVersion))
        {
          isEqual = deviceVersion.CompareTo(expectVersion) == 0;
        }
      }
      catch { }
      return isEqual;
    }

    public static T GetValue<T>(string registryKeyPath, string value, T defaultValue = default(T), [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
    {
      // Starts from the default so every failure path returns it.
      T registryValue = defaultValue;
      try
      {
        // Registry.GetValue returns null when the key is missing and the supplied default when
        // only the value is missing, so a missing value with a null default also takes the warning
        // branch.
        object registryObject = Registry.GetValue(registryKeyPath, value, defaultValue);
        // The type check rejects, for example, a QWORD read as long when T is int, or a DWORD when
        // T is string.
        if (registryObject is T)
        {
          T guarded = (T)registryObject;
          registryValue = guarded;
        }
        else if (Logger.IsActive(LogLevel.WARNING))
        {
          if (warnings == null) warnings = new List<string>();
          string key = callerName + "::GetValue('" + value + "')";
          if (!warnings.Contains(key))
          {
            warnings.Add(key);
            if (registryObject == null)
            {
              Logger.Warning($"Query failed - '{registryKeyPath}' does not exist; falling back to '{defaultValue}'. This warning message will now stop.",key);
            }
            else
            {
              Logger.Warning($"Query failed - Expecting type '{typeof(T)}' but read type '{registryObject.GetType()}'; falling back to '{defaultValue}'. This warning message will now stop.", key);
            }
          }
        }
      }
      catch (Exception e)
      {
        if (Logger.IsActive(LogLevel.ERROR))
        {
          if (errors == null) errors = new List<string>();
          // Uses the same key format as warnings but a separate list, so one read can produce both
          // one warning and one error.
          string key = callerName + "::GetValue('" + value + "')";
          if (!errors.Contains(key))
          {
            errors.Add(key);
            Logger.Exception($"Query failed; falling back to '{defaultValue}'. This error message will now stop.", e, key);
          }
        }
      }
      return registryValue;
    }

    private static void SetValue<T>(string registryKeyPath, string value, T data, [System.Runtime.CompilerServices.CallerMemberName] string callerName = null)
    {
      try
      {
        // Registry.SetValue creates the key if needed and infers the registry type from the data,
        // so an int is written as a DWORD and a string as a string value.
        Registry.SetValue(registryKeyPath, value, data);
      }
      catch (Exception e)
      {
        if (Logger.IsActive(LogLevel.ERROR))
        {
          if (errors == null) errors = new List<string>();
          string key = callerName + "::SetValue('" + value + "')";
          if (!errors.Contains(key))
          {
            errors.Add(key);
            Logger.Exception("Query failed. This error message will now stop.", e, key);
          }
        }
        // Unlike GetValue, the exception is rethrown after the once-only log, so callers such as
        // SetPreferredDevice must catch it.
        throw;
      }
    }

    private static bool CheckValueExists(string registryKeyPath, string value)
    {
      // Null means either the key or the value is absent; an existing value of any type counts as
      // present.
      return Registry.GetValue(registryKeyPath, value, NULL) != null;
    }

    // Only update registry key if it exists.
    // Creating keys that otherwise not created by the installation,
    // interferes with the default values.
    // If a T-2.2.1 version update preexisting key TortaLin Language = de
    // with (about) every menu selection a point is set and there will be a diff on regedit,
    // even if language en should persist into key.
    private static void UpdateValue<T>(string registryKeyPath, string value, T data)
    {
      // Without this check SetValue would create the value, which then overrides the getter's
      // default from then on.
      if (CheckValueExists(registryKeyPath, value))
      {
        SetValue(registryKeyPath, value, data);
      }
    }

    // Use 0 for all, too.
    private static int LimitedOrAll(int value)
    {
      // 0 or any negative value means unlimited and becomes int.MaxValue; positive values pass
      // through unchanged.
      return value <= 0 ? int.MaxValue : value;
    }
  }
}
