using LorreLor.Data;

namespace LorreLor.Settings
{
    /// <summary>
    /// Bounds of the configuration fields the user edits: the text lengths of <see cref="Limits"/>
    /// and the ranges of the numeric fields.
    /// </summary>
    public static class Vocom2Limits
    {
        public static readonly Range DeviceName = new Range(Limits.DeviceName);
        public static readonly Range WlanAPPSK = new Range(Limits.WlanAPPSK);
        public static readonly Range WlanInfraUserPassword = new Range(Limits.WlanInfraUserPassword);
        public static readonly Range WlanInfraPSK = new Range(Limits.WlanInfraPSK);

        /// <summary>
        /// A limited number of clients; 0 stands for unlimited and is set apart from this range.
        /// </summary>
        public static readonly Range WlanAPMaxClients = new Range(1, byte.MaxValue);

        /// <summary>
        /// Signal quality in percent, like the access point quality thresholds of the registry.
        /// </summary>
        public static readonly Range WlanInfraRoamingThreshold = new Range(0, 100);

        /// <summary>
        /// Inclusive bounds: of the length of a text field, or of the value of a numeric one.
        /// </summary>
        public struct Range
        {
            public Range(long min, long max)
            {
                Min = min;
                Max = max;
            }

            public Range(Limits.Length length) : this(length.MinLength, length.MaxLength)
            {
            }

            public long Min { get; }
            public long Max { get; }
            public long MaxLength => Max;
        }

        /// <summary>
        /// A null text has length 0.
        /// </summary>
        public static bool InRange(Range range, string text) => InRange(range, (long)(text?.Length ?? 0));

        public static bool InRange(Range range, long value) => value >= range.Min && value <= range.Max;
    }
}
