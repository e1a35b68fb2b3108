namespace TradingPlatformCommons.Data
{
    /// <summary>
    /// The first member is zero, the value of an unset field.
    /// </summary>
    public enum OrderSides
    {
        BUY,
        SELL
    }
}
