using System;
using LorreLor;
using VocomDevices;

namespace VCIConfig.ComTest
{
    /// <summary>
    /// The adapter's Ethernet (DoIP) detection on the vehicle connector: type A shares the pins of
    /// CAN2, both types those of J1708. The adapter detects on each request, so a test, a
    /// triggered detection and a reading of the configuration each see the vehicle as it is now.
    /// </summary>
    public class ComTestImpl_DoIP : ComTestImpl, IDisposable
    {
        protected override string Bus => "DOIP";

        /// <summary>
        /// True when a DoIP node (type A or B) answers; there is no baud rate to show.
        /// </summary>
        public override bool Run(I_ComTestParams comTestParams)
        {
            return Call(comTestParams, out _) == ConfigApiResult.Success;
        }

        /// <summary>
        /// Has the adapter detect anew; true when it ran the detection (found a node or not).
        /// </summary>
        public bool TriggerDoIPDetection(I_ComTestParams comTestParams)
        {
            return Call(comTestParams, out uint state) == ConfigApiResult.Success || state != 0;
        }

        public DoIPEthernetDetection GetDoIPConfiguration(I_ComTestParams comTestParams)
        {
            Call(comTestParams, out uint state);
            switch ((Device.DoipStatusEnum)state)
            {
                case Device.DoipStatusEnum.Detecting:
                    return DoIPEthernetDetection.Starting;
                case Device.DoipStatusEnum.DoipVariantA:
                    return DoIPEthernetDetection.TypeA;
                case Device.DoipStatusEnum.DoipVariantB:
                    return DoIPEthernetDetection.TypeB;
                default:
                    // no node, no DoIP on this adapter, or the adapter did not answer
                    return DoIPEthernetDetection.NotDetected;
            }
        }

        /// <summary>
        /// Holds nothing to release (used in a using block).
        /// </summary>
        public void Dispose()
        {
        }
    }

    public enum DoIPEthernetDetection
    {
        Starting,
        TypeA,
        TypeB,
        NotDetected
    }
}
