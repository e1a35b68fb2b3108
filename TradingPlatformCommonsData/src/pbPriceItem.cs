/*
 * A volume paired with a price, the price kept as a string.
 */
namespace Tradex.API.ProtoBufNet
{
    public class pbPriceItem
    {
        public uint Volume { get; set; }
        public string Price { get; set; }
    }
}
