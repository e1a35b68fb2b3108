/*
 * The state of one order as the listener receives it through OnOrderUpdated. Lots and AmountFilled
 * are kept as separate counts, so a partly filled order shows both. Price1, Price2 and
 * AveragePrice are strings rather than numbers, matching the string prices that AddOrder and
 * AmendOrder take. NonExecReason and RelatedOrder are plain text fields.
 */
using TradingPlatformCommons.Data;

namespace Tradex.API.ProtoBufNet
{
    public class pbOrderInfo
    {
        public string ClientOrderID { get; set; }
        public string OrderID { get; set; }
        public string ExchangeName { get; set; }
        public string ContractName { get; set; }
        public string ContractDate { get; set; }
        public string TraderAccount { get; set; }
        public OrderSides Side { get; set; }
        public OrderStates Status { get; set; }
        public int Lots { get; set; }
        public int AmountFilled { get; set; }
        public string Price1 { get; set; }
        public string Price2 { get; set; }
        public string AveragePrice { get; set; }
        public OrderOpenOrClose OpenClose { get; set; }
        public PositionType HedgeFlag { get; set; }
        public string NonExecReason { get; set; }
        public OrderTypes Type { get; set; }
        public string RelatedOrder { get; set; }
        public string SyradexStrategy { get; set; }
    }
}
