namespace TradingPlatformCommons.Data
{
    /// <summary>
    /// The first member is zero, the value of an unset field.
    /// </summary>
    public enum OrderOpenOrClose
    {
        OPEN,
        CLOSE,
        CLOSE_TODAY,
        AUTO
    }
}
