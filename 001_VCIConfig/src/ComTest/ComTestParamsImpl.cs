using VocomDevices;

namespace VCIConfig.ComTest
{
    public class ComTestParamsImpl : I_ComTestParams
    {
        /// <summary>
        /// The gate the tests reach the adapters through; the connection test page sets it.
        /// </summary>
        public static Vocom2DeviceGate DeviceGate { get; set; }

        public string SerialNumber { get; }
        public int Channel { get; set; }
        public int Baudrate { get; set; }
        /// <summary>
        /// 1 unless set: the baud rate is shown as it is (e.g. 9600 Bit/s for J1708).
        /// </summary>
        public int BaudrateFactor { get; set; } = 1;
        public string BaudrateLegend { get; set; }

        public ComTestParamsImpl(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        /// <summary>
        /// Holds nothing to release; the tests open no channel of their own. May be called more
        /// than once, as parameters are shared.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
