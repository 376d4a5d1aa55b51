namespace VCIConfig.ConfigDllApi.Constants
{
    /* State of the VCI during update process */
    public enum UpdateStateEnum
    {
        /* Current State is unknow */
        Unknown = 0,

        /* Update State is Data Upload */
        Upload = 1,

        /* Update State is Firmware Update */
        Update = 2,

        /* Update State is on rebooting */
        Reboot = 3,

        /* Update State is on error */
        Error = 4,
    };
}
