namespace LorreLor.Data
{
    /// <summary>
    /// Supply voltage level of an adapter, rising from Critical_Low to Critical_High; zero is
    /// Unknown. Both ends are faults: VERYEMPTY and ERROR (over-voltage).
    /// </summary>
    public enum BatteryQuality
    {
        Unknown = 0,
        Critical_Low = 1,
        VERYEMPTY = Critical_Low,
        Low = 2,
        EMPTY = Low,
        Normal = 3,
        High = 4,
        FULL = High,
        Critical_High = 5,
        ERROR = Critical_High
    }
}
