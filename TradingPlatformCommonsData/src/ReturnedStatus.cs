namespace TradingPlatformCommons.Data
{
    /// <summary>
    /// What an ITradeAPI call returns: whether it succeeded, the error and an optional message.
    /// </summary>
    public class ReturnedStatus
    {
        public bool IsSuccess { get; set; }
        public TradeAPIErrors Error { get; set; }
        public string Message { get; set; }

        public ReturnedStatus()
        {
        }

        public ReturnedStatus(bool isSuccess, TradeAPIErrors error)
        {
            IsSuccess = isSuccess;
            Error = error;
        }

        public ReturnedStatus(bool isSuccess, TradeAPIErrors error, string message)
        {
            IsSuccess = isSuccess;
            Error = error;
            Message = message;
        }
    }
}
