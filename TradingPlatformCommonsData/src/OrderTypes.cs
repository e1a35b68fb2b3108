namespace TradingPlatformCommons.Data
{
    /// <summary>
    /// The first member is zero, the value of an unset field.
    /// </summary>
    public enum OrderTypes
    {
        INVALID,
        LIMIT,
        MARKET,
        STOP_LIMIT,
        STOP_MARKET
    }
}
