namespace LorreLor.Data
{
    /// <summary>
    /// Pairing state of an adapter, as its status message reports it (1 paired, 2 paired to
    /// another tester, otherwise not paired).
    /// </summary>
    public enum PairingType
    {
        Unknown = 0,

        /// <summary>
        /// Not paired: free to be paired.
        /// </summary>
        Idle = 1,
        NotPair = Idle,

        /// <summary>
        /// Paired to this computer, so it can be unpaired.
        /// </summary>
        Pair = 2,
        UnPairing = Pair,

        /// <summary>
        /// Paired to another tester: protected against this one.
        /// </summary>
        PairForeign = 3,
        PairAnother = PairForeign,
        Protected = PairForeign,
        Unpairable = PairForeign
    }
}
