/*
 * Feeds gateway messages to a connected trade API and checks how each one becomes the listener's
 * callback objects. A message is a type name followed by key=value fields split by U+0001, and a
 * Contract value holds exchange, contract and date split by backslashes. Recorder.Next checks the
 * name of the very next event, so each test also proves which messages raise nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tradex.API.ProtoBufNet;
using TradingPlatformCommons.Data;
using Xunit;

namespace CSharpLib.Tests
{
    public class MessageTests
    {
        [Fact]
        public void OrderUpdateIsMappedAndNeedsClientOrderID()
        {
            using (Peer peer = new Peer())
            {
                Recorder recorder = new Recorder();
                peer.Trade(recorder);
                // Without a ClientOrderID this update raises no event at all: the next event taken
                // is already the P-7 order.
                peer.Write("OrderUpdate\u0001ServerOrderID=S0\u0001Status=Working");
                // Price1=9=8 shows that only the first '=' splits key from value. ServerOrderID
                // lands in OrderID and Error in NonExecReason.
                peer.Write("OrderUpdate\u0001ClientOrderID=P-7\u0001ServerOrderID=S1\u0001Contract=EX\\GOLD\\202612\u0001Account=ACC\u0001BuySell=Sell"
                    + "\u0001Quantity=4\u0001Price1=9=8\u0001OrderType=Stop\u0001OpenClose=T\u0001HedgeType=A\u0001Status=Rejected\u0001Error=no margin");

                pbOrderInfo order = recorder.Next<pbOrderInfo>("OnOrderUpdated");
                Assert.Equal(new[] { "P-7", "S1", "EX", "GOLD", "202612", "ACC", "9=8", "no margin" },
                    new[] { order.ClientOrderID, order.OrderID, order.ExchangeName, order.ContractName, order.ContractDate, order.TraderAccount, order.Price1, order.NonExecReason });
                Assert.Equal(OrderStates.REJECTED, order.Status);
                Assert.Equal(OrderSides.SELL, order.Side);
                Assert.Equal(4, order.Lots);
                // Text values map to enums: Stop gives STOP_MARKET, OpenClose T gives CLOSE_TODAY
                // and HedgeType A gives ARBITRAGE.
                Assert.Equal(OrderTypes.STOP_MARKET, order.Type);
                Assert.Equal(OrderOpenOrClose.CLOSE_TODAY, order.OpenClose);
                Assert.Equal(PositionType.ARBITRAGE, order.HedgeFlag);
            }
        }

        [Fact]
        public void FillReceivedIsMapped()
        {
            using (Peer peer = new Peer())
            {
                Recorder recorder = new Recorder();
                peer.Trade(recorder);
                peer.Write("FillReceived\u0001FillID=F1\u0001ClientOrderID=P-7\u0001ServerOrderID=S1\u0001Contract=EX\\GOLD\\202612\u0001Account=ACC"
                    + "\u0001BuySell=Buy\u0001Quantity=2\u0001Price=100.5\u0001FilledTime=10:29:15\u0001OpenClose=C\u0001HedgeType=H\u0001C-Strategy=S1");

                pbFillInfo fill = recorder.Next<pbFillInfo>("OnFillReceived");
                Assert.Equal(new[] { "F1", "P-7", "S1", "EX", "GOLD", "202612", "ACC", "100.5", "S1" },
                    new[] { fill.FillID, fill.ClientOrderID, fill.OrderID, fill.ExchangeName, fill.ContractName, fill.ContractDate, fill.TraderAccount, fill.Price, fill.SyradexStrategy });
                Assert.Equal(OrderSides.BUY, fill.Side);
                Assert.Equal(2, fill.Lots);
                // Only the time of day is checked, because FilledTime=10:29:15 carries no date.
                Assert.Equal(new TimeSpan(10, 29, 15), fill.FilledTime.TimeOfDay);
                // Here OpenClose=C gives CLOSE and HedgeType=H gives HEDGING, and C-Strategy fills
                // SyradexStrategy.
                Assert.Equal(OrderOpenOrClose.CLOSE, fill.OpenClose);
                Assert.Equal(PositionType.HEDGING, fill.HedgeFlag);
            }
        }

        [Fact]
        public void AccountUpdateAddsTheAccount()
        {
            using (Peer peer = new Peer())
            {
                Recorder recorder = new Recorder();
                peer.Trade(recorder);
                peer.Write("AccountUpdate\u0001Account=ACC\u0001Balance=1000.5\u0001Margin=200\u0001Cash=800.5\u0001UnPL=-3\u0001ClosePL=7");

                // A single AccountUpdate comes through as a one-item list on
                // OnTraderAccountsAdded, with Margin read into UsedMargin and ClosePL into
                // ClosedPL.
                pbAccountInfo account = recorder.Next<List<pbAccountInfo>>("OnTraderAccountsAdded").Single();
                Assert.Equal("ACC", account.TraderAccount);
                Assert.Equal(new[] { 1000.5, 200, 800.5, -3, 7 }, new[] { account.Balance, account.UsedMargin, account.Cash, account.UnPL, account.ClosedPL });
            }
        }

        [Fact]
        public void PositionUpdateNeedsAThreePartContract()
        {
            using (Peer peer = new Peer())
            {
                Recorder recorder = new Recorder();
                peer.Trade(recorder);
                peer.Write("PositionUpdate\u0001Account=ACC\u0001Contract=EX\\GOLD\\202612\u0001HedgeType=S\u0001Buys=3\u0001Sells=1\u0001PrevBuys=2"
                    + "\u0001PrevSells=4\u0001BuyAveragePrice=100.5\u0001SellAveragePrice=99\u0001ClosedPL=-1.5");
                // A four-part contract still raises OnPositionsUpdated, but its exchange and date
                // fields stay null.
                peer.Write("PositionUpdate\u0001Account=ACC\u0001Contract=EX\\GOLD\\202612\\X");

                pbPositionInfo position = recorder.Next<List<pbPositionInfo>>("OnPositionsUpdated").Single();
                Assert.Equal(new[] { "ACC", "EX", "GOLD", "202612" }, new[] { position.TraderAccount, position.ExchangeName, position.ContractName, position.ContractDate });
                Assert.Equal(PositionType.SPECULATION, position.HedgeFlag);
                Assert.Equal(new[] { 3, 1, 2, 4 }, new[] { position.Buys, position.Sells, position.PrevBuys, position.PrevSells });
                // Averages and ClosedPL keep their sign and fraction, for example -1.5.
                Assert.Equal(new[] { 100.5, 99, -1.5 }, new[] { position.BuyAveragePrice, position.SellAveragePrice, position.ClosedPL });
                position = recorder.Next<List<pbPositionInfo>>("OnPositionsUpdated").Single();
                Assert.Null(position.ExchangeName);
                Assert.Null(position.ContractDate);
            }
        }

        [Fact]
        public void StrategyBooksHoldOneItemPerNextItem()
        {
            using (Peer peer = new Peer())
            {
                Recorder recorder = new Recorder();
                peer.Trade(recorder);
                // NextItem closes an item whether or not it has an '='. B1/S1 and B2/S2 are each
                // closed by one, while B3 has none after it and is dropped.
                peer.Write("SyradexBookStrategyCollection\u0001C-Book=B1\u0001C-Strategy=S1\u0001NextItem=\u0001C-Book=B2\u0001C-Strategy=S2\u0001NextItem"
                    + "\u0001C-Book=B3");

                List<pbSyradexStrategyBook> books = recorder.Next<List<pbSyradexStrategyBook>>("OnSyradexBookStrategyCollectionUpdated");
                Assert.Equal(new[] { "B1/S1", "B2/S2" }, books.Select(b => b.StrategyBook + "/" + b.StrategyID));
            }
        }

        [Fact]
        public void MessageEndingInSnapshotDoneRaisesReady()
        {
            using (Peer peer = new Peer())
            {
                Recorder recorder = new Recorder();
                peer.Trade(recorder);
                // SnapshotDone at the end of a message is a bare token, not a key=value field.
                peer.Write("PositionUpdate\u0001Account=ACC\u0001Buys=1\u0001SnapshotDone");

                // OnReady is raised before the position list that came in the same message.
                recorder.Next("OnReady");
                Assert.Equal(1, recorder.Next<List<pbPositionInfo>>("OnPositionsUpdated").Single().Buys);
            }
        }
    }
}
