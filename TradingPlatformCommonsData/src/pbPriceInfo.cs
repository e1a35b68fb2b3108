/*
 * A price snapshot for one contract, passed to OnPriceUpdated. It holds single pbPriceItem values
 * for Last, Low, High, Total, Opening, Closing and Settlement, plus BidDOM and OfferDOM lists of
 * pbPriceItem and a Timestamp.
 */
using System;
using System.Collections.Generic;

namespace Tradex.API.ProtoBufNet
{
    public class pbPriceInfo
    {
        public string ExchangeName { get; set; }
        public string ContractName { get; set; }
        public string ContractDate { get; set; }
        public pbPriceItem Last { get; set; }
        public pbPriceItem Low { get; set; }
        public pbPriceItem High { get; set; }
        public pbPriceItem Total { get; set; }
        public pbPriceItem Opening { get; set; }
        public pbPriceItem Closing { get; set; }
        public pbPriceItem Settlement { get; set; }
        public List<pbPriceItem> BidDOM { get; set; }
        public List<pbPriceItem> OfferDOM { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
