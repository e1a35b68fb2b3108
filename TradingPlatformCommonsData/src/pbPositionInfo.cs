/*
 * The holding of one trader account in one contract under one hedge flag, sent in lists to
 * OnPositionsUpdated. Buys and sells are counted apart, each with its own average price, and
 * PrevBuys and PrevSells are held beside them.
 */
using TradingPlatformCommons.Data;

namespace Tradex.API.ProtoBufNet
{
    public class pbPositionInfo
    {
        public string TraderAccount { get; set; }
        public string ExchangeName { get; set; }
        public string ContractName { get; set; }
        public string ContractDate { get; set; }
        public PositionType HedgeFlag { get; set; }
        public int Buys { get; set; }
        public int Sells { get; set; }
        public int PrevBuys { get; set; }
        public int PrevSells { get; set; }
        public double BuyAveragePrice { get; set; }
        public double SellAveragePrice { get; set; }
        public double ClosedPL { get; set; }
    }
}
