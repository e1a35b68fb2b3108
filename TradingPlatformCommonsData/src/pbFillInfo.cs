/*
 * One fill, which reaches the listener through OnFillReceived. It carries the same ClientOrderID
 * and OrderID fields as pbOrderInfo, with its own FillID. Lots is a whole count and Price is kept
 * as text, while FilledTime is a DateTime.
 */
using System;
using TradingPlatformCommons.Data;

namespace Tradex.API.ProtoBufNet
{
    public class pbFillInfo
    {
        public string FillID { get; set; }
        public string ClientOrderID { get; set; }
        public string OrderID { get; set; }
        public string ExchangeName { get; set; }
        public string ContractName { get; set; }
        public string ContractDate { get; set; }
        public string TraderAccount { get; set; }
        public OrderSides Side { get; set; }
        public int Lots { get; set; }
        public string Price { get; set; }
        public DateTime FilledTime { get; set; }
        public OrderOpenOrClose OpenClose { get; set; }
        public PositionType HedgeFlag { get; set; }
        public string SyradexStrategy { get; set; }
    }
}
