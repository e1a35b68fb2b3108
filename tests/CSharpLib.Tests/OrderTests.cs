/*
 * Checks the frames the trade API writes for new, amended and cancelled orders, and the errors it
 * returns before writing anything. Each api is built with prefix P and seed 7, so client order IDs
 * run P-7, P-8 and on. Each test reads the frames back from its Peer through ReadFrame or
 * ReadCommand. The assertions pin the field order and the one-letter codes used for the open/close
 * and hedge flags.
 */
using System.Collections.Generic;
using CSharpLib;
using TradingPlatformCommons;
using TradingPlatformCommons.Data;
using Xunit;

namespace CSharpLib.Tests
{
    public class OrderTests
    {
        [Fact]
        public void AddOrderWritesSendOrderFrameAndNumbersTheOrders()
        {
            using (Peer peer = new Peer())
            {
                ITradeAPI api = peer.Trade(new Recorder());
                string id;
                ReturnedStatus status = api.AddOrder("ACC", "EX", "GOLD", "202612", OrderTypes.LIMIT, OrderSides.BUY, 3, "100.5", "99",
                    OrderOpenOrClose.OPEN, PositionType.HEDGING, null, out id);
                Assert.True(status.IsSuccess);
                Assert.Equal("P-7", id);
                // Field order is fixed: ID, Contract joined by backslashes, side, quantity, type,
                // OpenClose letter, Price1, HedgeType letter, Account, then Price2.
                string payload = "SendOrder\u0001ClientOrderID=P-7\u0001Contract=EX\\GOLD\\202612\u0001BuySell=BUY\u0001Quantity=3\u0001OrderType=LIMIT"
                    + "\u0001OpenClose=O\u0001Price1=100.5\u0001HedgeType=H\u0001Account=ACC\u0001Price2=99\n";
                // The header's ten digits are the payload length, including its '\n', padded with
                // leading zeros.
                Assert.Equal("#" + payload.Length.ToString("D10") + "#" + payload, peer.ReadFrame());

                // With empty prices, Price1 is still written with no value while Price2 is left
                // out. AUTO becomes A and SPECULATION becomes S.
                api.AddOrder("ACC", "EX", "GOLD", "202612", OrderTypes.MARKET, OrderSides.SELL, 1, "", "",
                    OrderOpenOrClose.AUTO, PositionType.SPECULATION, new Dictionary<string, string> { { "C-Strategy", "S1" } }, out id);
                Assert.Equal("P-8", id);
                // Options carry each dictionary entry as key, U+0002, value.
                Assert.Equal("SendOrder\u0001ClientOrderID=P-8\u0001Contract=EX\\GOLD\\202612\u0001BuySell=SELL\u0001Quantity=1\u0001OrderType=MARKET"
                    + "\u0001OpenClose=A\u0001Price1=\u0001HedgeType=S\u0001Account=ACC\u0001Options=C-Strategy\u0002S1", peer.ReadCommand());
            }
        }

        [Fact]
        public void AddOrderRefusesUnknownTypeAndMissingConnectionWithoutUsingASeed()
        {
            using (Peer peer = new Peer())
            {
                Recorder recorder = new Recorder();
                // The api is built but not connected, so AddOrder must fail with
                // API_not_connected.
                ITradeAPI api = new Tradexapi(recorder, "P", 7);
                string id;
                ReturnedStatus status = api.AddOrder("ACC", "EX", "GOLD", "202612", OrderTypes.LIMIT, OrderSides.BUY, 1, "1", "",
                    OrderOpenOrClose.OPEN, PositionType.SPECULATION, null, out id);
                Assert.False(status.IsSuccess);
                Assert.Equal(TradeAPIErrors.API_not_connected, status.Error);
                Assert.Null(id);

                api.ConnectTrade("127.0.0.1", peer.Port);
                peer.Accept();
                recorder.Next("OnHostConnected");
                // INVALID is refused with API_unknown_order_type, and no frame is written: the
                // next command read is the STOP_LIMIT order.
                status = api.AddOrder("ACC", "EX", "GOLD", "202612", OrderTypes.INVALID, OrderSides.BUY, 1, "1", "",
                    OrderOpenOrClose.OPEN, PositionType.SPECULATION, null, out id);
                Assert.Equal(TradeAPIErrors.API_unknown_order_type, status.Error);
                Assert.Null(id);
                api.AddOrder("ACC", "EX", "GOLD", "202612", OrderTypes.STOP_LIMIT, OrderSides.BUY, 1, "1", "",
                    OrderOpenOrClose.CLOSE_TODAY, PositionType.ARBITRAGE, null, out id);
                // A refused order leaves id null and does not use up an ID, so the first order
                // sent after two refusals is still P-7.
                Assert.Equal("P-7", id);
                Assert.Contains("\u0001OrderType=STOP_LIMIT\u0001OpenClose=T\u0001Price1=1\u0001HedgeType=A", peer.ReadCommand());
            }
        }

        [Fact]
        public void AddOrderWithListsJoinsThemAndNeedsFlags()
        {
            using (Peer peer = new Peer())
            {
                ITradeAPI api = peer.Trade(new Recorder());
                string id;
                // The list overload joins each list with '|' in the order given: two accounts, two
                // OpenClose letters and two hedge letters.
                ReturnedStatus status = api.AddOrder(new List<string> { "A1", "A2" }, "EX", "GOLD", "202612", OrderTypes.STOP_MARKET, OrderSides.SELL, 2, "9", "8",
                    new List<OrderOpenOrClose> { OrderOpenOrClose.OPEN, OrderOpenOrClose.CLOSE }, new List<PositionType> { PositionType.SPECULATION, PositionType.HEDGING }, null, out id);
                Assert.True(status.IsSuccess);
                Assert.Equal("SendOrder\u0001ClientOrderID=P-7\u0001Contract=EX\\GOLD\\202612\u0001BuySell=SELL\u0001Quantity=2\u0001OrderType=STOP_MARKET"
                    + "\u0001OpenClose=O|C\u0001Price1=9\u0001HedgeType=S|H\u0001Account=A1|A2\u0001Price2=8", peer.ReadCommand());

                // An empty hedge list or an empty OpenClose list is refused with
                // API_custom_message and a message naming the missing flag, and no ID is given
                // out.
                status = api.AddOrder(new List<string>(), "EX", "GOLD", "202612", OrderTypes.LIMIT, OrderSides.BUY, 1, "1", "",
                    new List<OrderOpenOrClose> { OrderOpenOrClose.OPEN }, new List<PositionType>(), null, out id);
                Assert.Equal(TradeAPIErrors.API_custom_message, status.Error);
                Assert.Equal("No hedge flag is given.", status.Message);
                status = api.AddOrder(new List<string>(), "EX", "GOLD", "202612", OrderTypes.LIMIT, OrderSides.BUY, 1, "1", "",
                    new List<OrderOpenOrClose>(), new List<PositionType> { PositionType.HEDGING }, null, out id);
                Assert.Equal("No OpenClose flag is given.", status.Message);
                Assert.Null(id);
            }
        }

        [Fact]
        public void AmendOrderSendsNewQuantityAndPrices()
        {
            using (Peer peer = new Peer())
            {
                ITradeAPI api = peer.Trade(new Recorder());
                // The amend frame is keyed by client order ID alone; the account argument does not
                // appear in it.
                Assert.True(api.AmendOrder("P-7", "ACC", OrderTypes.STOP_LIMIT, 5, "101", "100").IsSuccess);
                Assert.Equal("AmendOrder\u0001ClientOrderID=P-7\u0001Quantity=5\u0001OrderType=STOP_LIMIT\u0001Price1=101\u0001Price2=100", peer.ReadCommand());
            }
        }

        [Fact]
        public void CancelOrderSendsItsFrame()
        {
            using (Peer peer = new Peer())
            {
                ITradeAPI api = peer.Trade(new Recorder());
                Assert.True(api.CancelOrder("P-7").IsSuccess);
                // 30 is 11 for CancelOrder, 1 for U+0001, 17 for ClientOrderID=P-7 and 1 for '\n'.
                Assert.Equal("#0000000030#CancelOrder\u0001ClientOrderID=P-7\n", peer.ReadFrame());
            }
        }
    }
}
