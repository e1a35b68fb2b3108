namespace TradingPlatformCommons.Data
{
    /// <summary>
    /// The first member is zero, the value of an unset field.
    /// </summary>
    public enum OrderStates
    {
        SENT,
        QUEUED,
        WORKING,
        AMEND_PENDING,
        CANCEL_PENDING,
        FILLED,
        CANCELLED,
        REJECTED
    }
}
