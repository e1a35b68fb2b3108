/*
 * Checks that the trade and price connections can be dropped and opened again, and how the
 * keep-alive check handles answered, unanswered and unrequested replies. Each test stands up a
 * Peer as the gateway and a Recorder as the listener. It then drives the API and asserts the exact
 * order of the events raised and of the frames the peer reads.
 */
using System.Threading.Tasks;
using Tradex.API.ProtoBufNet;
using TradingPlatformCommons;
using Xunit;

namespace CSharpLib.Tests
{
    public class TradeConnectionTests
    {
        [Fact]
        public void DisconnectTradeClosesOnceAndConnectTradeConnectsAgain()
        {
            using (Peer peer = new Peer())
            {
                Recorder recorder = new Recorder();
                ITradeAPI api = peer.Trade(recorder);
                api.DisconnectTrade();
                recorder.Next("OnHostDisconnected");
                // ReadFrame returns null only when the peer reads end of stream, so the socket was
                // closed and no frame was written before the close.
                Assert.Null(peer.ReadFrame());

                // The same api object dials again, and the peer's listener is still open, so a
                // second Accept takes the new socket.
                api.ConnectTrade("127.0.0.1", peer.Port);
                peer.Accept();
                recorder.Next("OnHostConnected");
            }
        }
    }

    public class MarketConnectionTests
    {
        [Fact]
        public void DisconnectMarketClosesOnceAndConnectMarketConnectsAgain()
        {
            using (Peer peer = new Peer())
            {
                Recorder recorder = new Recorder();
                ITradeAPI api = peer.Market(recorder);
                api.DisconnectMarket();
                recorder.Next("OnPriceDisconnected");
                Assert.Null(peer.ReadFrame());

                api.ConnectMarket("127.0.0.1", peer.Port);
                peer.Accept();
                recorder.Next("OnPriceConnected");
            }
        }
    }

    public class KeepAliveTests
    {
        [Fact]
        public void AnsweredKeepAliveKeepsTheConnectionAndUnansweredOneRebuildsIt()
        {
            using (Peer answering = new Peer())
            using (Peer silent = new Peer())
            {
                Recorder silentRecorder = new Recorder();
                // The silent peer is set up on another task, so both APIs connect and start their
                // keep-alive timing side by side.
                Task<ITradeAPI> silentApi = Task.Run(() => silent.Trade(silentRecorder));
                Recorder recorder = new Recorder();
                answering.Trade(recorder);

                // A KeepAlive payload is 10 bytes, 'KeepAlive' plus '\n', which gives the header
                // count. Answering with ACKKeepAlive lets a second KeepAlive follow with no
                // disconnect event.
                Assert.Equal("#0000000010#KeepAlive\n", answering.ReadFrame());
                answering.Write("ACKKeepAlive");
                Assert.Equal("#0000000010#KeepAlive\n", answering.ReadFrame());
                Assert.True(recorder.IsEmpty);

                silentApi.Wait();
                // This peer never answers, so the API reports the trade host as lost and dials the
                // same port again, which Accept takes.
                Assert.Equal("#0000000010#KeepAlive\n", silent.ReadFrame());
                silentRecorder.Next("OnHostDisconnected");
                silent.Accept();
                silentRecorder.Next("OnHostConnected");
            }
        }

        [Fact]
        public void AnAckKeepAliveWithNoKeepAlivePendingIsConsumedAndReadingGoesOn()
        {
            using (Peer trade = new Peer())
            using (Peer market = new Peer())
            {
                Recorder recorder = new Recorder();
                trade.Trade(recorder);
                // This ACK arrives with no KeepAlive outstanding, yet the update written after it
                // still reaches the listener, here and on the price connection.
                trade.Write("ACKKeepAlive");
                trade.Write("OrderUpdate\u0001ClientOrderID=P-7");
                Assert.Equal("P-7", recorder.Next<pbOrderInfo>("OnOrderUpdated").ClientOrderID);

                Recorder prices = new Recorder();
                market.Market(prices);
                market.Write("ACKKeepAlive");
                market.Write("PriceUpdate\u0001Contract=EX\\A\\1");
                Assert.Equal("A", prices.Next<pbPriceInfo>("OnPriceUpdated").ContractName);
            }
        }
    }
}
