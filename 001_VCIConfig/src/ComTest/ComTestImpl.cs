using System.Globalization;
using LorreLor;

namespace VCIConfig.ComTest
{
    /// <summary>
    /// A test through the gate's ComTest call: the adapter listens on its line of the vehicle
    /// connector and reports what answered. One object per line that runs in parallel, because it
    /// keeps the baud rate of its last run.
    /// </summary>
    public abstract class ComTestImpl : I_ComTest
    {
        private uint detectedBaudrate;

        /// <summary>
        /// The line as the gate names it: "CAN", "J1708" or "DOIP".
        /// </summary>
        protected abstract string Bus { get; }

        public virtual bool Run(I_ComTestParams comTestParams)
        {
            bool success = Call(comTestParams, out uint detected) == ConfigApiResult.Success;
            detectedBaudrate = success ? detected : 0;
            return success;
        }

        public string GetDetectedBaudrate()
        {
            return detectedBaudrate.ToString(CultureInfo.InvariantCulture);
        }

        protected ConfigApiResult Call(I_ComTestParams comTestParams, out uint detected)
        {
            detected = 0;
            if (ComTestParamsImpl.DeviceGate == null || comTestParams == null)
                return ConfigApiResult.ConfigApiNotLoaded;
            // A negative baud rate asks for none; 0 lets the adapter detect it.
            uint baudrate = comTestParams.Baudrate > 0 ? (uint)comTestParams.Baudrate : 0;
            return ComTestParamsImpl.DeviceGate.ComTest(comTestParams.SerialNumber, Bus, comTestParams.Channel, baudrate, out detected);
        }
    }

    public class ComTestImpl_CAN : ComTestImpl
    {
        protected override string Bus => "CAN";
    }

    /// <summary>
    /// J1708 has one line and the adapter reports its baud rate; Channel and Baudrate are unused.
    /// </summary>
    public class ComTestImpl_J1708 : ComTestImpl
    {
        protected override string Bus => "J1708";
    }
}
