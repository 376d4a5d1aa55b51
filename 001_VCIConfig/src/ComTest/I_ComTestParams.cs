using System;

namespace VCIConfig.ComTest
{
    /// <summary>
    /// What a test is run with: the adapter, the line's channel and baud rate (0: the adapter
    /// detects it), and how the view shows a baud rate (Baudrate / BaudrateFactor, then the legend).
    /// </summary>
    public interface I_ComTestParams : IDisposable
    {
        string SerialNumber { get; }
        int Channel { get; set; }
        int Baudrate { get; set; }
        int BaudrateFactor { get; set; }
        string BaudrateLegend { get; set; }
    }
}
