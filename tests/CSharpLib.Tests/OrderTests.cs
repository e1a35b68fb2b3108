using System.Collections.Generic;
using CSharpLib;
using TradingPlatformCommons;
using TradingPlatformCommons.Data;
using Xunit;

namespace CSharpLib.Tests
{
    public class OrderTests
    {
        internal static ITradeAPI ConnectTrade(Peer peer, Recorder recorder)
        {
            ITradeAPI api = new Tradexapi(recorder, "P", 7);
            api.ConnectTrade("127.0.0.1", peer.Port);
            peer.Accept();
            recorder.Next("OnHostConnected");
            return api;
        }

        [Fact]
        public void AddOrderWritesSendOrderFrameAndNumbersTheOrders()
        {
            using (Peer peer = new Peer())
            {
                ITradeAPI api = ConnectTrade(peer, new Recorder());
                string id;
                ReturnedStatus status = api.AddOrder("ACC", "EX", "GOLD", "202612", OrderTypes.LIMIT, OrderSides.BUY, 3, "100.5", "99",
                    OrderOpenOrClose.OPEN, PositionType.HEDGING, null, out id);
                Assert.True(status.IsSuccess);
                Assert.Equal("P-7", id);
                string payload = "SendOrder\u0001ClientOrderID=P-7\u0001Contract=EX\\GOLD\\202612\u0001BuySell=BUY\u0001Quantity=3\u0001OrderType=LIMIT"
                    + "\u0001OpenClose=O\u0001Price1=100.5\u0001HedgeType=H\u0001Account=ACC\u0001Price2=99\n";
                Assert.Equal("#" + payload.Length.ToString("D10") + "#" + payload, peer.ReadFrame());

                api.AddOrder("ACC", "EX", "GOLD", "202612", OrderTypes.MARKET, OrderSides.SELL, 1, "", "",
                    OrderOpenOrClose.AUTO, PositionType.SPECULATION, new Dictionary<string, string> { { "C-Strategy", "S1" } }, out id);
                Assert.Equal("P-8", id);
                Assert.Equal("SendOrder\u0001ClientOrderID=P-8\u0001Contract=EX\\GOLD\\202612\u0001BuySell=SELL\u0001Quantity=1\u0001OrderType=MARKET"
                    + "\u0001OpenClose=AUTO\u0001Price1=\u0001HedgeType=S\u0001Account=ACC\u0001Options=C-Strategy\u0002S1", peer.ReadCommand());
            }
        }
    }
}
