namespace VCIConfig.ComTest
{
    /// <summary>
    /// A communication test on one vehicle line of an adapter (see TestConnectionController).
    /// </summary>
    public interface I_ComTest
    {
        /// <summary>
        /// Runs the test once; true when the vehicle answered on the line.
        /// </summary>
        bool Run(I_ComTestParams comTestParams);

        /// <summary>
        /// The baud rate the last run found, as decimal text; "0" when it found none.
        /// </summary>
        string GetDetectedBaudrate();
    }
}
