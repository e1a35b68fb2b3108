/*
 * Checks price subscriptions and price parsing on the market connection. The API keeps
 * subscriptions across connections and sends them once connected, and a PriceUpdate split across
 * socket reads is still parsed whole.
 */
using System.Linq;
using System.Threading;
using CSharpLib;
using Tradex.API.ProtoBufNet;
using TradingPlatformCommons;
using TradingPlatformCommons.Data;
using Xunit;

namespace CSharpLib.Tests
{
    public class PriceTests
    {
        [Fact]
        public void SubscriptionsAreCountedAndSentOnceConnected()
        {
            using (Peer peer = new Peer())
            {
                Recorder recorder = new Recorder();
                ITradeAPI api = new Tradexapi(recorder, "P", 7);
                // Subscribing before ConnectMarket returns API_not_connected, yet the contract is
                // kept: its Subscribe frame is the first command after connecting.
                Assert.Equal(TradeAPIErrors.API_not_connected, api.SubscribePrice("EX", "A", "1", false).Error);
                api.ConnectMarket("127.0.0.1", peer.Port);
                peer.Accept();
                Assert.Equal("Subscribe\u0001Contract=EX\\A\\1", peer.ReadCommand());

                // Two subscribes and two unsubscribes of B put just one Subscribe and one
                // Unsubscribe frame on the wire.
                Assert.True(api.SubscribePrice("EX", "B", "2", true).IsSuccess);
                Assert.True(api.SubscribePrice("EX", "B", "2", false).IsSuccess);
                Assert.True(api.UnsubscribePrice("EX", "B", "2", false).IsSuccess);
                Assert.True(api.UnsubscribePrice("EX", "B", "2", true).IsSuccess);
                Assert.Equal("Subscribe\u0001Contract=EX\\B\\2", peer.ReadCommand());
                Assert.Equal("Unsubscribe\u0001Contract=EX\\B\\2", peer.ReadCommand());

                using (Peer moved = new Peer())
                {
                    // Connecting to another port resends only what is still subscribed: A, not the
                    // removed B.
                    api.ConnectMarket("127.0.0.1", moved.Port);
                    moved.Accept();
                    Assert.Equal("Subscribe\u0001Contract=EX\\A\\1", moved.ReadCommand());
                }
            }
        }

        [Fact]
        public void PriceUpdatesAreParsedWholeAcrossReads()
        {
            using (Peer peer = new Peer())
            {
                Recorder recorder = new Recorder();
                peer.Market(recorder);
                byte[] first = Peer.Frame("PriceUpdate\u0001Contract=TOCOM\\GOLD\\201109\u0001Last=70,102915\u0001Bid=5,100.5,3,100.0"
                    + "\u0001Offer=4,101\u0001High=116\u0001Total=-1346596");
                byte[] second = Peer.Frame("PriceUpdate\u0001Contract=TOCOM\\GOLD\\201110\u0001Last=1,7");
                byte[] both = first.Concat(second).ToArray();
                // The first 40 bytes end partway through the first frame, and the sleep makes it
                // likely that the two writes arrive in separate reads.
                peer.WriteRaw(both.Take(40).ToArray());
                Thread.Sleep(200);
                peer.WriteRaw(both.Skip(40).ToArray());

                pbPriceInfo price = recorder.Next<pbPriceInfo>("OnPriceUpdated");
                Assert.Equal(new[] { "TOCOM", "GOLD", "201109" }, new[] { price.ExchangeName, price.ContractName, price.ContractDate });
                // Last=70,102915 is volume then price; Bid holds volume,price pairs, two levels
                // here.
                Assert.Equal(70u, price.Last.Volume);
                Assert.Equal("102915", price.Last.Price);
                Assert.Equal(new[] { "5@100.5", "3@100.0" }, price.BidDOM.Select(i => i.Volume + "@" + i.Price));
                Assert.Equal(new[] { "4@101" }, price.OfferDOM.Select(i => i.Volume + "@" + i.Price));
                Assert.Equal("116", price.High.Price);
                // Total=-1346596 comes out as the unsigned volume 1346596.
                Assert.Equal(1346596u, price.Total.Volume);
                // The second frame, which arrived in the same write as the end of the first, is
                // parsed as well.
                Assert.Equal("201110", recorder.Next<pbPriceInfo>("OnPriceUpdated").ContractDate);
            }
        }
    }
}
