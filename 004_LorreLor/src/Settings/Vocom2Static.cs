/*
 * Holds fixed process, folder and executable names, an event name, thresholds and identifier
 * strings as compile-time constants that the rest of the program reads through one stateless
 * static class.
 */
namespace LorreLor.Settings
{
    public static class Vocom2Static
    {
        public const string VocomServiceName = "VOCOM II Service";
        public const string SysTrayAppProccessName = "TortaLin";
        public const string SysTrayAppFolderName = "TortaLin";
        public const string SysTrayAppExeName = "TortaLin.exe";

        public const string ConfigAppProccessName = "VCIConfig";
        public const string ConfigAppFolderName = "VCIConfig";
        public const string ConfigAppExeName = "VCIConfig.exe";

        public const string ConfigAppLanguageChangedSystemEventName = "VOCOM II Configurator Language Changed";

        /// <summary>
        /// Five spaces, so any comparison against it must be exact, since trimming would turn it
        /// into an empty string.
        /// </summary>
        public const string MagicNoChangePassword = "     ";
        public const byte DefaultWlanInfraRoamingThreshold = 20;

        public const uint VoltageThreshold = 1000;

        /// <summary>
        /// Being const, these values are copied into each referencing assembly at compile time, so
        /// changing one needs those assemblies rebuilt.
        /// </summary>
        public const string IR_Tough = "IR14423";
        public const string IR_Light = "IR14424";
        public const string IR_Dongle_NoDoIP = "IR14945";
        public const string IR_Dongle_DoIP = "IR17435";
        public const string SN_Tough_TPM = "7160000";
        public const string SN_Dongle_TPM = "7320000";
    }
}
