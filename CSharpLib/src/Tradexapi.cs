/*
 * Adapts a trading gateway reached over two TCP links, trade and market, to the ITradeAPI
 * interface, exchanging framed text messages whose fields are split by \x01. Public connect and
 * disconnect calls only push requests onto stacks. One background thread per link takes the newest
 * request, opens or closes the TcpClient and sends keep-alives; for the market link it also
 * re-sends the counted subscriptions after a reconnect. Order and subscription calls write frames
 * under APILock. Asynchronous read callbacks collect bytes per connection, cut out complete
 * frames, fill order, fill, account, position, strategy and price objects through the Generate
 * helpers, and hand them to the listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using Tradex.API.ProtoBufNet;
using TradingPlatformCommons.Data;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Concurrent;

namespace CSharpLib
{
    /// <summary>
    /// Trade api，为第三方提供的api的聚合层
    /// </summary>
    public class Tradexapi:TradingPlatformCommons.ITradeAPI
    {
        /// <summary>
        /// Plain accessor over apiID, which the constructor sets to an empty string.
        /// </summary>
        public string APIID { get { return apiID; } set { apiID = value; } }
        private string apiID;
        /// <summary>
        /// Serializes the public calls, so seed increments and the frames they write do not
        /// interleave with each other. The checkers take it too for their keep-alives and
        /// resubscriptions.
        /// </summary>
        private object APILock = new object();
        /// <summary>
        /// Separates the command name and each key=value field in every frame, outgoing and
        /// incoming. On the trade link only the first '=' of a field splits key from value. The
        /// market link splits on '=' as well, so its values are read correctly only when they hold
        /// no '='.
        /// </summary>
        private const char FIELD_DELIMITER = '\x01';
        /// <summary>
        /// Used only inside the Options field of SendOrder. Each key and each value is followed by
        /// this character and the last one is trimmed, so the pairs a=1 and b=2 become a, 1, b, 2
        /// joined by this character.
        /// </summary>
        private const char SECOND_LEVEL_FIELD_DELIMITER = '\x02';
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="listener"> 上层api的客户端交互类(其他开发商提供的api) </param>
        public Tradexapi(TradingPlatformCommons.ITradeAPIListener listener, String orderIDPrefix, int orderIDSeed)
        {
            apiID=string.Empty;
            itradeAPIListener = listener;
            oidPrefix = orderIDPrefix;
            oidSeed = orderIDSeed;
            // Both values are seconds. timeForKeepAlive is the silence that triggers a keep-alive
            // and also the wait for its ACK. checkIntervals is the sleep at the end of every
            // checker pass.
            timeForKeepAlive = 5;
            checkIntervals = 5;
            isMarketConnectedByCheck = true;
            isTradeConnectedByCheck = true;
            // The checker threads are created here but started by the first ConnectMarket or
            // ConnectTrade call. They are background threads, so their endless loops do not keep
            // the process alive.
            marketCheck = new Thread(CheckConnectOfMarket);
            tradeCheck = new Thread(CheckConnectOfTrade);
            marketCheck.IsBackground = true;
            tradeCheck.IsBackground = true;
            subscriptionCounts = new Dictionary<string, int>();
        }

        /// <summary>
        /// 连接交易
        /// </summary>
        /// <param name="ipAddress">ip地址</param>
        /// <param name="port">端口</param>
        ConcurrentStack<SocketConnection> stackMarketSockets=new ConcurrentStack<SocketConnection>();
        /// <summary>
        /// Same role for the trade checker, which receives ConnectTrade and DisconnectTrade
        /// requests here.
        /// </summary>
        ConcurrentStack<SocketConnection> stackTradeSockets = new ConcurrentStack<SocketConnection>();
        public void ConnectTrade(string ipAddress , int port)
        {
            lock (APILock)
            {
                // Nothing is opened here. The first call starts the checker thread, which acts on
                // the request at once; later requests wait for the checker's next pass, which then
                // connects synchronously. The listener learns of success through OnHostConnected.
                SocketConnection socket = new SocketConnection(ipAddress, port, false);
                stackTradeSockets.Push(socket);
                // IsAlive keeps Start from being called twice. The checker loop never ends, so a
                // started thread stays alive and later calls only queue requests.
                if (!tradeCheck.IsAlive)
                {
                    tradeCheck.Start();
                }
            }
        }

        /// <summary>
        /// 连接行情
        /// </summary>
        /// <param name="ipAddress">ip 地址</param>
        /// <param name="port">端口</param>
        public void ConnectMarket(string ipAddress , int port)
        {
            lock (APILock)
            {
                // Same as ConnectTrade for the market link. After the checker connects, it also
                // re-sends every subscription kept in subscriptionCounts.
                SocketConnection socket = new SocketConnection(ipAddress, port, false);
                stackMarketSockets.Push(socket);
                if (!marketCheck.IsAlive)
                {
                    marketCheck.Start();
                }
            }
        }
        
        /// <summary>
        /// 断开交易连接
        /// </summary>
        public void DisconnectTrade()
        {
            lock(APILock){
                // The checker ignores the address in a close request. It closes tradeClient, calls
                // OnHostDisconnected and sets tradeClient to null, then stays idle, sending no
                // keep-alives, until a later ConnectTrade request.
                SocketConnection socket=new SocketConnection(tradeIP, tradePort, true);
                stackTradeSockets.Push(socket);
            }
        }
        
        /// <summary>
        /// 断开行情连接
        /// </summary>
        public void DisconnectMarket()
        {
            lock(APILock){
                // Market counterpart of DisconnectTrade; the checker closes marketClient and calls
                // OnPriceDisconnected, while subscriptionCounts is kept for the next connect.
                SocketConnection socket=new SocketConnection(marketIP, marketPort, true);
                stackMarketSockets.Push(socket);
            }
        }
        
        /// <summary>
        /// 订阅某个特定合约的市场价格
        /// </summary>
        /// <param name="exchangeName">交易所名称</param>
        /// <param name="contractName">合约名称</param>
        /// <param name="contractDate">交割日期</param>
        /// <param name="DOM">获取的市场价格是否需要深度价格</param>
        /// <returns>订阅成功返回true,失败返回false</returns>
        public ReturnedStatus SubscribePrice(string exchangeName , string contractName , string contractDate , bool DOM)
        {
            lock(APILock){
                // Subscriptions are reference counted per contract key. subscriptionCounts is
                // locked inside APILock, the same order the market checker uses. Two calls for one
                // contract raise the count to 1 and then 2; only the first writes a Subscribe
                // frame, and the second returns success without writing.
                int count = 0;
                lock(subscriptionCounts){
                    // The key joins the three names with a backslash, as in EXCH\CON\D1. The
                    // market checker splits it on backslash to resubscribe and uses the first
                    // three parts.
                    string key = exchangeName + "\\" + contractName + "\\" + contractDate;
                    if (!subscriptionCounts.TryGetValue(key, out count))
                    {
                        count = 0;
                    }
                    count++;
                    subscriptionCounts[key] = count;
                }
                // The count is raised even if the frame cannot be sent. A first subscribe while
                // disconnected returns API_not_connected yet leaves count 1, so the checker's
                // resubscription sends the key after the next market connect.
                if (count == 1)
                {
                    return DoSubscribePrice(exchangeName, contractName, contractDate, DOM);
                }
                else
                {
                    return new ReturnedStatus(true, TradeAPIErrors.API_no_error, null);
                }
            }
        }
        
        
        /// <summary>
        /// 发送具体下单请求。
        /// </summary>
        /// <param name="traderAccount">交易者帐号</param>
        /// <param name="exchangeName">合约所属交易所名称</param>
        /// <param name="contractName">合约名称</param>
        /// <param name="contractDate">交割月份</param>
        /// <param name="orderType">报单价格条件</param>
        /// <param name="buyOrSell">买卖方向</param>
        /// <param name="lots">手数</param>
        /// <param name="price1">价格1(限价、触发价)</param>
        /// <param name="price2">价格2(触发后的限定价格)</param>
        /// <param name="OC">开平(O-开仓,C-平仓,T- 开平今,A-自动开平 )</param>
        /// <param name="hedgeFlag">投保标志(S-投机,H-套保,A-套利)</param>
        /// <param name="clientOrderID">客户端定义的报单编号，判断结果是否到达服务器端用的编号</param>
        public ReturnedStatus AddOrder(string traderAccount , string exchangeName , string contractName , string contractDate , OrderTypes orderType , OrderSides buyOrSell , 
        int lots , string price1 , string price2 , OrderOpenOrClose OC , PositionType hedgeFlag , Dictionary<string, string> options,out string clientOrderID)
        {
            lock (APILock)
            {
                // clientOrderID is null on every failure path, including the early order-type
                // return, and it is cleared again at the end if sending failed.
                clientOrderID = null;
                ReturnedStatus status = new ReturnedStatus();
                status.IsSuccess = true;
                // Only these four types are accepted. Anything else returns API_unknown_order_type
                // before a seed is used.
                if (!((orderType == OrderTypes.LIMIT) || (orderType == OrderTypes.MARKET) || (orderType == OrderTypes.STOP_LIMIT) || (orderType == OrderTypes.STOP_MARKET)))
                {
                    return new ReturnedStatus(false, TradeAPIErrors.API_unknown_order_type);
                }
                // Hedge and open/close flags become one-letter codes before any seed is used.
                // ARBITRAGE gives A, HEDGING gives H and others give S; OPEN, CLOSE and
                // CLOSE_TODAY give O, C and T.
                string HF = TranslateHedgeFlag(hedgeFlag);
                string OCflag = TranslateOCFlag(OC);
                try
                {
                    // A null tradeStream means no trade connection has been made yet, and then no
                    // seed is taken. A stream that is set but no longer usable fails in Write
                    // instead, after the seed was used. Both cases are reported as
                    // API_not_connected.
                    if (tradeStream != null)
                    {
                        // The seed is post-incremented, so with prefix P and seed 7 this order is
                        // P-7 and the next one P-8. It advances even if the write below fails,
                        // which leaves a gap in the sequence.
                        clientOrderID = oidPrefix + "-" + (oidSeed++).ToString();
                        // The required fields always appear in this order. BuySell, Quantity and
                        // OrderType carry the enum names and number as ToString gives them, and
                        // price1 goes out as given, even when empty.
                        string output = "SendOrder" + FIELD_DELIMITER
                             + "ClientOrderID=" + clientOrderID + FIELD_DELIMITER
                             + "Contract=" + exchangeName + "\\" + contractName + "\\" + contractDate + FIELD_DELIMITER
                             + "BuySell=" + buyOrSell.ToString() + FIELD_DELIMITER
                             + "Quantity=" + lots.ToString() + FIELD_DELIMITER
                             + "OrderType=" + orderType.ToString() + FIELD_DELIMITER
                             + "OpenClose=" + OCflag + FIELD_DELIMITER
                             + "Price1=" + price1 + FIELD_DELIMITER
                             + "HedgeType=" + HF;
                        // Account and Price2 are added only when non-empty, so a null or empty
                        // account sends no Account field.
                        if (!string.IsNullOrEmpty(traderAccount))
                        {
                            output += (FIELD_DELIMITER + "Account=" + traderAccount);
                        }
                        if (!string.IsNullOrEmpty(price2))
                        {
                            output += (FIELD_DELIMITER + "Price2=" + price2);
                        }

                        //追加其他可选参数
                        if (options != null && options.Count > 0)
                        {
                            // Options is a single field whose value alternates key and value, each
                            // followed by the second-level delimiter. The Remove below drops the
                            // trailing one. Pairs follow the dictionary's enumeration order.
                            output += FIELD_DELIMITER + "Options=";
                            foreach (KeyValuePair<String, String> item in options)
                            {
                                output += item.Key + SECOND_LEVEL_FIELD_DELIMITER + item.Value + SECOND_LEVEL_FIELD_DELIMITER;
                            }
                            output = output.Remove(output.Length - 1);
                        }

                        output += '\n';
                        // Frame header: '#', the UTF-8 byte length of the message including '\n'
                        // zero-padded to ten digits, then '#'. The length counts bytes, not chars,
                        // so a non-ASCII character adds more than one.
                        // "CancelOrder\x01ClientOrderID=P-7\n" is 30 bytes and gets
                        // "#0000000030#".
                        output = "#" + Encoding.UTF8.GetBytes(output).Length.ToString("0000000000") + "#" + output;
                        // The whole frame, header and account included, goes to the trace
                        // listeners before it is written.
                        Trace.WriteLine(output);
                        byte[] bytes = Encoding.UTF8.GetBytes(output);
                        // Written synchronously under APILock. The checkers take the same lock for
                        // their keep-alive writes, so those cannot land inside this frame.
                        tradeStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        status.Error = TradeAPIErrors.API_not_connected;
                        status.IsSuccess = false;
                    }
                }
                catch (Exception)
                {
                    status.Error = TradeAPIErrors.API_not_connected;
                    status.IsSuccess = false;
                }
                if (!status.IsSuccess)
                {
                    clientOrderID = null;
                }
                return status;
            }
        }

        /// <summary>
        /// Same wire format as the single-account AddOrder, except that hedge flags, open/close
        /// flags and accounts are each sent as one field with values joined by '|'. With hedgeFlags
        /// HEDGING and SPECULATION and OCs OPEN, the frame carries HedgeType=H|S and OpenClose=O.
        /// </summary>
        public ReturnedStatus AddOrder(List<string> traderAccounts, string exchangeName, string contractName, string contractDate, OrderTypes orderType, OrderSides buyOrSell,
            int lots, string price1, string price2, List<OrderOpenOrClose> OCs, List<PositionType> hedgeFlags, Dictionary<string, string> options,out string clientOrderID)
        {
            lock (APILock)
            {
                clientOrderID = null;
                ReturnedStatus status = new ReturnedStatus();
                status.IsSuccess = true;
                if (!((orderType == OrderTypes.LIMIT) || (orderType == OrderTypes.MARKET) || (orderType == OrderTypes.STOP_LIMIT) || (orderType == OrderTypes.STOP_MARKET)))
                {
                    return new ReturnedStatus(false, TradeAPIErrors.API_unknown_order_type);
                }
                string HF=string.Empty;
                // An empty hedge list returns a custom error before the open/close list is checked
                // and before a seed is used. An empty open/close list does the same with its own
                // message.
                if (hedgeFlags.Count() > 0)
                {
                    for (int i = 0; i < hedgeFlags.Count(); i++)
                    {
                        HF += TranslateHedgeFlag(hedgeFlags[i]);
                        if (i < hedgeFlags.Count() - 1)
                        {
                            HF += "|";
                        }
                    }
                }
                else
                {
                    return new ReturnedStatus(false, TradeAPIErrors.API_custom_message, "No hedge flag is given.");
                }
                string OCflag=string.Empty;
                if (OCs.Count() > 0)
                {
                    for (int i = 0; i < OCs.Count(); i++)
                    {
                        OCflag += TranslateOCFlag(OCs[i]);
                        if (i < OCs.Count() - 1)
                        {
                            OCflag += "|";
                        }
                    }
                }
                else
                {
                    return new ReturnedStatus(false, TradeAPIErrors.API_custom_message, "No OpenClose flag is given.");
                }
                try
                {
                    if (tradeStream != null)
                    {
                        clientOrderID = oidPrefix + "-" + (oidSeed++).ToString();
                        string output = "SendOrder" + FIELD_DELIMITER
                             + "ClientOrderID=" + clientOrderID + FIELD_DELIMITER
                             + "Contract=" + exchangeName + "\\" + contractName + "\\" + contractDate + FIELD_DELIMITER
                             + "BuySell=" + buyOrSell.ToString() + FIELD_DELIMITER
                             + "Quantity=" + lots.ToString() + FIELD_DELIMITER
                             + "OrderType=" + orderType.ToString() + FIELD_DELIMITER
                             + "OpenClose=" + OCflag + FIELD_DELIMITER
                             + "Price1=" + price1 + FIELD_DELIMITER
                             + "HedgeType=" + HF;
                        // A null or empty account list sends no Account field. Two accounts A1 and
                        // A2 become Account=A1|A2.
                        if (traderAccounts != null && traderAccounts.Count() > 0)
                        {
                            string accounts = "";
                            for (int i = 0; i < traderAccounts.Count(); i++)
                            {
                                accounts += traderAccounts[i];
                                if (i < traderAccounts.Count() - 1)
                                {
                                    accounts += "|";
                                }
                            }
                            output += (FIELD_DELIMITER + "Account=" + accounts);
                        }
                        if (!string.IsNullOrEmpty(price2))
                        {
                            output += (FIELD_DELIMITER + "Price2=" + price2);
                        }

                        //追加其他可选参数
                        if (options != null && options.Count > 0)
                        {
                            output += FIELD_DELIMITER + "Options=";
                            foreach (KeyValuePair<String, String> item in options)
                            {
                                output += item.Key + SECOND_LEVEL_FIELD_DELIMITER + item.Value + SECOND_LEVEL_FIELD_DELIMITER;
                            }
                            output = output.Remove(output.Length - 1);
                        }

                        output += '\n';
                        // Framed exactly like the single-account overload: ten-digit UTF-8 byte
                        // count between '#' signs, message ending in '\n'.
                        output = "#" + Encoding.UTF8.GetBytes(output).Length.ToString("0000000000") + "#" + output;
                        Trace.WriteLine(output);
                        byte[] bytes = Encoding.UTF8.GetBytes(output);
                        tradeStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        status.Error = TradeAPIErrors.API_not_connected;
                        status.IsSuccess = false;
                    }
                }
                catch (Exception)
                {
                    status.Error = TradeAPIErrors.API_not_connected;
                    status.IsSuccess = false;
                }
                if (!status.IsSuccess)
                {
                    clientOrderID = null;
                }
                return status;
            }
        }

        /// <summary>
        /// 发送具体改单请求。
        /// 修改报单时只有下列部分可以修改报单类型、手数、价格。
        /// </summary>
        /// <param name="clientOrderID">报单编号</param>
        /// <param name="traderAccount">交易者帐号</param>
        /// <param name="orderType">报单价格条件</param>
        /// <param name="lots">手数</param>
        /// <param name="price1">价格1(限价、触发价)</param>
        /// <param name="price2">价格2(触发后的限定价格)</param>
        public ReturnedStatus AmendOrder(string clientOrderID,string traderAccount , OrderTypes orderType , int lots , string price1 , string price2)
        {
            // Sends ClientOrderID, Quantity, OrderType, Price1 and, when not empty, Price2.
            // Success means only that the frame was written.
            lock(APILock){
                ReturnedStatus status = new ReturnedStatus();
                status.IsSuccess = true;
                try
                {
                    if (tradeStream != null)
                    {
                        // The order is identified only by clientOrderID, and the new type goes out
                        // by its enum name, as in SendOrder.
                        string output = "AmendOrder" + FIELD_DELIMITER
                            + "ClientOrderID=" + clientOrderID + FIELD_DELIMITER
                            + "Quantity=" + lots.ToString() + FIELD_DELIMITER
                            + "OrderType=" + orderType.ToString() + FIELD_DELIMITER
                            + "Price1=" + price1;
                        if (!string.IsNullOrEmpty(price2))
                        {
                            output += (FIELD_DELIMITER + "Price2=" + price2);
                        }
                        output += '\n';
                        output = "#" + Encoding.UTF8.GetBytes(output).Length.ToString("0000000000") + "#" + output;
                        byte[] bytes = Encoding.UTF8.GetBytes(output);
                        tradeStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        status.Error = TradeAPIErrors.API_not_connected;
                        status.IsSuccess = false;
                    }
                }
                catch (Exception)
                {
                    status.Error = TradeAPIErrors.API_not_connected;
                    status.IsSuccess = false;
                }
                return status;
            }
        }
        
        
        /// <summary>
        /// 发送具体撤单请求。
        /// </summary>
        /// <param name="clientOrderID">报单编号</param>
        public ReturnedStatus CancelOrder(string clientOrderID)
        {
            lock(APILock){
                ReturnedStatus status = new ReturnedStatus();
                status.IsSuccess = true;
                try
                {
                    if (tradeStream != null)
                    {
                        // Only the client order ID is sent. Success means the frame was written;
                        // changes to order state reach the listener only through OrderUpdate
                        // messages read by ProcessTradeMessage.
                        string output = "CancelOrder" + FIELD_DELIMITER
                            + "ClientOrderID=" + clientOrderID;
                        output += '\n';
                        output = "#" + Encoding.UTF8.GetBytes(output).Length.ToString("0000000000") + "#" + output;
                        byte[] bytes = Encoding.UTF8.GetBytes(output);
                        tradeStream.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        status.Error = TradeAPIErrors.API_not_connected;
                        status.IsSuccess = false;
                    }
                }
                catch (Exception)
                {
                    status.Error = TradeAPIErrors.API_not_connected;
                    status.IsSuccess = false;
                }
                return status;
            }
        }

        /// <summary>
        /// 取消订阅某个特定合约的市场价格
        /// </summary>
        /// <param name="exchangeName">交易所名称</param>
        /// <param name="contractName">合约名称</param>
        /// <param name="contractDate">交割日期</param>
        /// <param name="DOM">是否为深度价格</param>
        public ReturnedStatus UnsubscribePrice(string exchangeName , string contractName , string contractDate , bool DOM)
        {
            lock(APILock){
                // Mirrors SubscribePrice. An unknown key returns success without writing anything.
                // Otherwise the count drops by one. From 2 it becomes 1, is stored, and success
                // returns. From 1 it becomes 0, the key is removed so reconnects stop
                // resubscribing it, and an Unsubscribe frame is written.
                int count = 0;
                lock(subscriptionCounts){
                    string key = exchangeName + "\\" + contractName + "\\" + contractDate;
                    if (!subscriptionCounts.TryGetValue(key, out count))
                    {
                        return new ReturnedStatus(true, TradeAPIErrors.API_no_error, null);
                    }

                    count--;

                    if (count == 0)
                    {
                        subscriptionCounts.Remove(key);
                    }
                    else
                    {
                        subscriptionCounts[key] = count;
                    }
                }

                // The key is removed before the frame is tried, so a failed Unsubscribe still
                // drops the contract from later resubscriptions.
                if (count == 0)
                {
                    return DoUnsubscribePrice(exchangeName, contractName, contractDate, DOM);
                }
                else
                {
                    return new ReturnedStatus(true, TradeAPIErrors.API_no_error, null);
                }
            }
        }

        /// <summary>
        /// Runs forever on the market checker thread. Each pass reads the newest queued request and
        /// then takes one of three paths. It closes on a disconnect request. It maintains an
        /// existing client: reconnecting on a changed target, sending a keep-alive after silence,
        /// reconnecting when not connected. Or it connects when there is no client. Reconnects are
        /// followed by re-sending the subscriptions in subscriptionCounts.
        /// </summary>
        private void CheckConnectOfMarket() 
        {
            SocketConnection socket;
            // ip, port and the disconnect flag persist across passes and change only when a
            // request is found, so the checker keeps acting on the last request it saw.
            string ip = null;
            int port = 0;
            bool newIsWantToDisconnect = false;
            while (true)
            {
                if(stackMarketSockets.TryPeek(out socket))
                {
                    newIsWantToDisconnect = socket.IsWantToDisconnect;
                    // A close request clears ip and port to null and 0.
                    ip = socket.IsWantToDisconnect ? null : socket.IP;
                    port = socket.IsWantToDisconnect ? 0 : socket.Port;
                    while (stackMarketSockets.TryPop(out socket)) ;
                }
                // After closing, marketClient is null and the flag stays set. Later passes do
                // nothing until a ConnectMarket request clears the flag and the last branch
                // connects again.
                if (newIsWantToDisconnect)
                {
                    if (marketClient != null)
                    {
                        marketClient.Close();
                        itradeAPIListener.OnPriceDisconnected(this);
                        marketClient = null;
                    }
                }
                else if (marketClient != null)
                {
                    // A request for a different address or port closes the current client and
                    // connects to the new target in this same pass.
                    if ((ip != null && ip != marketIP) || port != marketPort)
                    {
                        marketClient.Close();
                        itradeAPIListener.OnPriceDisconnected(this);
                        DoConnectMarket(ip , port);
                        // Holds APILock and then subscriptionCounts, the order SubscribePrice and
                        // UnsubscribePrice use, while writing one Subscribe frame per stored key
                        // with DOM true. The count is not sent, so a key subscribed three times
                        // gets one frame.
                        lock(APILock)
                        lock(subscriptionCounts)
                        {
                            foreach (string key in subscriptionCounts.Keys)
                            {
                                string[] split = key.Split('\\');
                                DoSubscribePrice(split[0], split[1], split[2], true);
                            }
                        }
                    }
                    else
                    {
                        // Connected is read once. A pass that has already reconnected after a
                        // missing ACK therefore does not reconnect a second time in the
                        // not-connected block below. Connected reflects the socket state as of its
                        // last I/O, so a dead link often shows up only through the keep-alive.
                        bool isConnected = marketClient.Connected;
                        if (isConnected)
                        {
                            // Fires when nothing has been read for timeForKeepAlive seconds: with
                            // a last read at t, the keep-alive goes out on the first pass at or
                            // after t+5. Every completed read updates lastMarketReceiveTime,
                            // whatever it carried.
                            if (DateTime.Now.CompareTo(lastMarketReceiveTime.AddSeconds(timeForKeepAlive)) >= 0)
                            {
                                string cmd = "KeepAlive\n";
                                cmd = "#" + Encoding.UTF8.GetBytes(cmd).Length.ToString("0000000000") + "#" + cmd;
                                byte[] byteArray = Encoding.UTF8.GetBytes(cmd);
                                // Cleared before sending, and set again by ProcessMarketMessage
                                // when an ACKKeepAlive arrives. With timeForKeepAlive at 5, the
                                // gateway has 5 seconds to answer before the connection is closed
                                // and rebuilt.
                                isMarketConnectedByCheck = false;
                                timeOutOfMarket = DateTime.Now.AddSeconds(timeForKeepAlive);
                                if (marketStream != null)
                                {
                                    lock (APILock)
                                    {
                                        marketStream.Write(byteArray, 0, byteArray.Length);
                                    }
                                }
                                // The checker blocks here for the whole wait. With the
                                // checkIntervals sleep that follows, a pass that sends a
                                // keep-alive takes about 10 seconds, and queued requests wait that
                                // long.
                                Thread.Sleep(timeForKeepAlive * 1000);
                                if (!isMarketConnectedByCheck)
                                {
                                    Trace.WriteLine(string.Format("Market is Timeout ,reconnect... Timeout: {0} Now:{1}" , timeOutOfMarket.ToString("HH:mm:ss") , DateTime.Now.ToString("HH:mm:ss")));
                                    marketClient.Close();
                                    itradeAPIListener.OnPriceDisconnected(this);
                                    DoConnectMarket(ip , port);
                                    if (marketClient != null)
                                    {
                                        lock(APILock)
                                        lock(subscriptionCounts)
                                        {
                                            foreach (string key in subscriptionCounts.Keys)
                                            {
                                                string[] split = key.Split('\\');
                                                DoSubscribePrice(split[0], split[1], split[2], true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Reached when the socket reports it is no longer connected. The client is
                        // replaced at the last known target, and subscriptions are re-sent if a
                        // client object exists afterwards.
                        if (!isConnected)
                        {
                            Trace.WriteLine("Market Client disconnect ,reconnect...  " + DateTime.Now.ToString("HH:mm:ss"));
                            marketClient.Close();
                            itradeAPIListener.OnPriceDisconnected(this);
                            DoConnectMarket(ip , port);
                            if (marketClient != null)
                            {
                                lock(APILock)
                                lock(subscriptionCounts)
                                {
                                    foreach (string key in subscriptionCounts.Keys)
                                    {
                                        string[] split = key.Split('\\');
                                        DoSubscribePrice(split[0], split[1], split[2], true);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // No client yet: either the first ConnectMarket request, or a ConnectMarket
                    // after a close. A connect that throws leaves marketClient null, so the
                    // attempt repeats every pass until it succeeds.
                    if (marketClient == null)
                    {
                        DoConnectMarket(ip, port);
                        if (marketClient != null)
                        {
                            lock(APILock)
                            lock(subscriptionCounts)
                            {
                                foreach (string key in subscriptionCounts.Keys)
                                {
                                    string[] split = key.Split('\\');
                                    DoSubscribePrice(split[0], split[1], split[2], true);
                                }
                            }
                        }
                    }
                }
                Thread.Sleep(checkIntervals * 1000);
            }
        }

        /// <summary>
        /// Same loop as CheckConnectOfMarket for the trade link, using tradeClient, tradeStream,
        /// the trade flags and OnHostDisconnected. The trade side keeps no subscriptions, so a
        /// reconnect only replaces the client and leaves reading and OnHostConnected to
        /// DoConnectTrade.
        /// </summary>
        private void CheckConnectOfTrade()
        {
            SocketConnection socket;
            string ip = null;
            int port = 0;
            bool newIsWantToDisconnect = false;
            while (true)
            {
                if (stackTradeSockets.TryPeek(out socket))
                {
                    newIsWantToDisconnect = socket.IsWantToDisconnect;
                    ip = socket.IsWantToDisconnect ? null : socket.IP;
                    port = socket.IsWantToDisconnect ? 0 : socket.Port;
                    while (stackTradeSockets.TryPop(out socket)) ;
                }
                if (newIsWantToDisconnect)
                {
                    if (tradeClient != null)
                    {
                        tradeClient.Close();
                        itradeAPIListener.OnHostDisconnected(this);
                        tradeClient = null;
                    }
                }
                else if (tradeClient != null)
                {
                    // A new target closes the old client and connects without waiting for the next
                    // pass.
                    if ((ip != null && ip != tradeIP) || port != tradePort)
                    {
                        tradeClient.Close();
                        itradeAPIListener.OnHostDisconnected(this);
                        DoConnectTrade(ip , port);
                    }
                    else
                    {
                        bool isConnected = tradeClient.Connected;
                        if (isConnected)
                        {
                            // Same silence test as on the market side, using lastTradeReceiveTime,
                            // which every completed trade read sets.
                            if (DateTime.Now.CompareTo(lastTradeReceiveTime.AddSeconds(timeForKeepAlive)) >= 0)
                            {
                                string cmd = "KeepAlive\n";
                                cmd = "#" + Encoding.UTF8.GetBytes(cmd).Length.ToString("0000000000") + "#" + cmd;
                                byte[] byteArray = Encoding.UTF8.GetBytes(cmd);
                                // Cleared before sending, and set again by ProcessTradeMessage on
                                // ACKKeepAlive. If no ACK arrives within timeForKeepAlive seconds,
                                // the client is closed and rebuilt.
                                isTradeConnectedByCheck = false;
                                timeOutOfTrade = DateTime.Now.AddSeconds(timeForKeepAlive);
                                if (tradeStream != null)
                                {
                                    lock (APILock)
                                    {
                                        tradeStream.Write(byteArray, 0, byteArray.Length);
                                    }
                                }
                                Thread.Sleep(timeForKeepAlive * 1000);
                                if (!isTradeConnectedByCheck)
                                {
                                    Trace.WriteLine(string.Format("Trade is Timeout ,reconnect... Timeout: {0} Now:{1}" ,timeOutOfTrade.ToString("HH:mm:ss"), DateTime.Now.ToString("HH:mm:ss")));
                                    tradeClient.Close();
                                    itradeAPIListener.OnHostDisconnected(this);
                                    DoConnectTrade(ip, port);
                                }
                            }
                        }
                        // Uses the Connected value captured above, so a client just rebuilt after
                        // a missed ACK is not replaced again in this pass.
                        if (!isConnected)
                        {
                            tradeClient.Close();
                            itradeAPIListener.OnHostDisconnected(this);
                            DoConnectTrade(ip, port);
                        }
                    }
                }
                else
                {
                    // A failed first connect leaves tradeClient null and is retried each pass.
                    // Meanwhile the order calls return API_not_connected because tradeStream is
                    // still null.
                    if (tradeClient == null)
                    {
                        DoConnectTrade(ip, port);
                    }
                }
                Thread.Sleep(checkIntervals * 1000);
            }
        }
        
        /// <summary>
        /// Records the target before connecting, so the checker compares later requests against it
        /// even when the attempt fails. The TcpClient constructor connects synchronously and blocks
        /// the trade checker. On success the method takes the stream, starts the read chain with a
        /// fresh MemoryStream that holds partial frames for this connection only, and then calls
        /// OnHostConnected. A failure is only traced: the listener is not called and tradeStream is
        /// left as it was.
        /// </summary>
        private void DoConnectTrade(String ip, int port)
        {
            tradeIP = ip;
            tradePort = port;
            try
            {
                tradeClient = new TcpClient(tradeIP, tradePort);
                if (tradeClient != null)
                {
                    tradeStream = tradeClient.GetStream();
                    MemoryStream memStream = new MemoryStream();
                    byte[] byteArray = new byte[BUFFERSIZE];
                    BeginReadInfo readInfo = new BeginReadInfo(tradeStream, tradeClient, byteArray, memStream);
                    tradeStream.BeginRead(byteArray, 0, byteArray.Length, ProcessTradeMessage, readInfo);
                    itradeAPIListener.OnHostConnected(this);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("{0}\r\n{1}", ex.Message, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Trace.TraceError("{0}\r\n{1}", ex.InnerException.Message, ex.InnerException.StackTrace);
                }
            }
        }

        /// <summary>
        /// Same steps as DoConnectTrade for the market link, ending with OnPriceConnected. The
        /// checker re-sends subscriptions after this returns, so the read chain is already running
        /// when those frames go out.
        /// </summary>
        private void DoConnectMarket(String ip, int port)
        {
            marketIP = ip;
            marketPort = port;
            try
            {
                marketClient = new TcpClient(marketIP, marketPort);
                if (marketClient != null)
                {
                    marketStream = marketClient.GetStream();
                    MemoryStream memStream = new MemoryStream();
                    byte[] byteArray = new byte[BUFFERSIZE];
                    BeginReadInfo readInfo = new BeginReadInfo(marketStream, marketClient, byteArray, memStream);
                    marketStream.BeginRead(byteArray, 0, byteArray.Length, ProcessMarketMessage, readInfo);
                    itradeAPIListener.OnPriceConnected(this);
                }
            }
            catch (Exception ex)
            {
                 Trace.TraceError("{0}\r\n{1}", ex.Message, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Trace.TraceError("{0}\r\n{1}", ex.InnerException.Message, ex.InnerException.StackTrace);
                }
            }
        }

        /// <summary>
        /// Writes one Subscribe frame without touching the counts. It takes no lock of its own;
        /// both callers hold APILock around it. The status is API_not_connected when marketStream
        /// is null or the write throws.
        /// </summary>
        private ReturnedStatus DoSubscribePrice(string exchangeName , string contractName , string contractDate , bool DOM)
        {
            ReturnedStatus status = new ReturnedStatus();
            status.IsSuccess = true;
            try
            {
                if (marketStream != null)
                {
                    string output = "Subscribe" + FIELD_DELIMITER
                        + "Contract=" + exchangeName + "\\" + contractName + "\\" + contractDate;
                    output += '\n';
                    output = "#" + Encoding.UTF8.GetBytes(output).Length.ToString("0000000000") + "#" + output;
                    byte[] bytes = Encoding.UTF8.GetBytes(output);
                    marketStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    status.Error = TradeAPIErrors.API_not_connected;
                    status.IsSuccess = false;
                }
            }
            catch (Exception)
            {
                status.Error = TradeAPIErrors.API_not_connected;
                status.IsSuccess = false;
            }
            return status;
        }

        /// <summary>
        /// Counterpart of DoSubscribePrice. UnsubscribePrice calls it, under APILock, only when a
        /// contract's count reaches zero.
        /// </summary>
        private ReturnedStatus DoUnsubscribePrice(string exchangeName , string contractName , string contractDate , bool DOM)
        {
            ReturnedStatus status = new ReturnedStatus();
            status.IsSuccess = true;
            try
            {
                if (marketStream != null)
                {
                    string output = "Unsubscribe" + FIELD_DELIMITER
                                             + "Contract=" + exchangeName + "\\" + contractName + "\\" + contractDate;
                    output += '\n';
                    output = "#" + Encoding.UTF8.GetBytes(output).Length.ToString("0000000000") + "#" + output;
                    byte[] bytes = Encoding.UTF8.GetBytes(output);
                    marketStream.Write(bytes, 0, bytes.Length);
                }
                else
                {
                    status.Error = TradeAPIErrors.API_not_connected;
                    status.IsSuccess = false;
                }
            }
            catch (Exception)
            {
                status.Error = TradeAPIErrors.API_not_connected;
                status.IsSuccess = false;
            }
            return status;
        }

        /// <summary>
        /// Completion callback of the trade read chain, run on a thread-pool thread, which is also
        /// where the listener callbacks run. It finishes the read, appends the bytes to the
        /// connection's MemoryStream and handles every complete frame in it. It then starts the
        /// next read with a new chunk buffer and the same MemoryStream. The chain ends without a
        /// new read when the callback belongs to a replaced client, when the peer closes, or when
        /// an exception is caught.
        /// </summary>
        private void ProcessTradeMessage(IAsyncResult iar)
        {
            BeginReadInfo readInfo = iar.AsyncState as BeginReadInfo;
            if (readInfo == null)
            {
                return;
            }
            lastTradeReceiveTime = DateTime.Now;
            byte[] byteArray = readInfo.ByteArray;
            NetworkStream netStream = readInfo.NetStream;
            MemoryStream memStream = readInfo.MemStream;
            TcpClient client = readInfo.Client;
            // A callback for a client the checker has already replaced returns without EndRead and
            // without a new read. This ends the old connection's chain, and any data it still held
            // is dropped.
            if (client != tradeClient)
            {
                return;
            }
            try
            {
                int counts = netStream.EndRead(iar);
                // Zero bytes means the gateway closed the connection. The client is closed and
                // OnHostDisconnected is called, but tradeClient still refers to it, so recovery is
                // left to the trade checker.
                if (counts == 0)
                {
                    client.Close();
                    itradeAPIListener.OnHostDisconnected(this);
                    return;
                }
                memStream.Write(byteArray, 0, counts);
                // GetBuffer is called after the Write because a Write that grows the stream moves
                // it to a larger array. The loop below does not write to memStream, so buffer
                // stays the backing array while frames are cut from it.
                byte[] buffer = memStream.GetBuffer();
                while (true)
                {
                    int payloadLength = 0;
                    // Position, not Length, is the amount of unread data. Twelve bytes are needed:
                    // the '#', ten digits and the closing '#'. The two '#' are not checked. Ten
                    // characters that do not parse as an int throw, and the outer catch logs that
                    // without starting another read.
                    if (memStream.Position >= 12)
                    {
                        payloadLength = int.Parse(Encoding.UTF8.GetString(buffer, 1, 10));
                    }
                    // Only a complete frame is taken. With payloadLength 30 the frame needs
                    // 12 + 30 = 42 bytes before Position. With fewer bytes the loop stops and waits
                    // for the next read, which appends to the same memStream.
                    if (payloadLength > 0 && (memStream.Position - 12 >= payloadLength))
                    {
                        // payloadLength - 1 drops the trailing '\n', so the message text never ends
                        // with it.
                        string message = Encoding.UTF8.GetString(buffer, 12, payloadLength - 1);
                        // An ACKKeepAlive clears the pending check, whether it arrives by the
                        // deadline set when the keep-alive was sent or after it. It is consumed
                        // here, reading goes on, and it never reaches the listener.
                        if (message.StartsWith("ACKKeepAlive"))
                        {
                            isTradeConnectedByCheck = true;
                            // The ACK frame is moved out of the buffer the same way as the other
                            // frames below, and the loop then looks for another complete frame.
                            for (int i = 0; i < memStream.Position - 12 - payloadLength; i++)
                            {
                                buffer[i] = buffer[i + 12 + payloadLength];
                            }
                            memStream.Position = memStream.Position - 12 - payloadLength;
                        }
                        else
                        {
                            // Checked on the whole text before dispatch, so a message ending in
                            // SnapshotDone calls OnReady and is then handled under its command
                            // name like any other.
                            if (message.EndsWith("SnapshotDone"))
                            {
                                itradeAPIListener.OnReady(this);
                            }
                            // Field 0 is the command name. Each later field splits at its first
                            // '=' only, so values may contain '=', and a field with no '=' gets an
                            // empty value. OrderUpdate, ClientOrderID=P-7, Status=Filled joined by
                            // \x01 becomes OrderUpdate, ClientOrderID, P-7, Status, Filled, which
                            // the loops below walk as key/value pairs from index 1.
                            string[] fields = message.Split(FIELD_DELIMITER);
                            List<String> infos = new List<string>();
                            for (int i = 0; i < fields.Length; i++)
                            {
                                if (i != 0)
                                {
                                    string[] keyAndValue = fields[i].Split(new char[] { '=' }, 2);
                                    infos.Add(keyAndValue[0]);
                                    infos.Add(keyAndValue.Length > 1 ? keyAndValue[1] : string.Empty);
                                }
                                else
                                {
                                    infos.Add(fields[i]);
                                }
                            }
                            string[] messages = infos.ToArray();
                            // Each message kind is delivered only when its identifying field
                            // arrived: ClientOrderID for orders, FillID for fills, TraderAccount
                            // for accounts and positions, and at least one completed item for
                            // strategy books. A frame with any other command name is consumed and
                            // dropped.
                            if (messages[0] == "OrderUpdate")
                            {
                                pbOrderInfo orderInfo = new pbOrderInfo();
                                for (int i = 1; i + 1 < messages.Length; i = i + 2)
                                {
                                    GenerateOrderInfo(messages[i], messages[i + 1], orderInfo);
                                }
                                if (null != orderInfo.ClientOrderID)
                                {
                                    itradeAPIListener.OnOrderUpdated(this, orderInfo);
                                }

                            }
                            else if (messages[0] == "FillReceived")
                            {
                                pbFillInfo fillInfo = new pbFillInfo();
                                for (int i = 1; i + 1 < messages.Length; i = i + 2)
                                {
                                    GenerateFillInfo(messages[i], messages[i + 1], fillInfo);

                                }
                                if (null != fillInfo.FillID)
                                {
                                    itradeAPIListener.OnFillReceived(this, fillInfo);
                                }
                            }
                            else if (messages[0] == "AccountUpdate")
                            {
                                pbAccountInfo accountInfo = new pbAccountInfo();
                                for (int i = 1; i + 1 < messages.Length; i = i + 2)
                                {
                                    GenerateAccountInfo(messages[i], messages[i + 1], accountInfo);
                                }
                                if (null != accountInfo.TraderAccount)
                                {
                                    // Accounts and positions go to the listener one per message,
                                    // each wrapped in a one-element list.
                                    itradeAPIListener.OnTraderAccountsAdded(this, new List<pbAccountInfo> { accountInfo });
                                }
                            }
                            else if (messages[0] == "SyradexBookStrategyCollection")
                            {
                                // The collection and a single working item are both handed to the
                                // helper, which turns the working item into an entry at each
                                // NextItem key.
                                List<pbSyradexStrategyBook> newSyradexBookStrategyCollection = new List<pbSyradexStrategyBook>();
                                pbSyradexStrategyBook newSyradexBookStrategyItem = new pbSyradexStrategyBook();
                                for (int i = 1; i + 1 < messages.Length; i = i + 2)
                                {
                                    GenerateSyradexBookStrategyItems(messages[i], messages[i + 1], newSyradexBookStrategyCollection, newSyradexBookStrategyItem);
                                }
                                if (newSyradexBookStrategyCollection.Count > 0)
                                {
                                    itradeAPIListener.OnSyradexBookStrategyCollectionUpdated(this, newSyradexBookStrategyCollection);
                                }
                            }
                            else if (messages[0] == "PositionUpdate")
                            {
                                pbPositionInfo positionInfo = new pbPositionInfo();
                                for (int i = 1; i + 1 < messages.Length; i = i + 2)
                                {
                                    GeneratePositionInfo(messages[i], messages[i + 1], positionInfo);

                                }
                                if (null != positionInfo.TraderAccount)
                                {
                                    itradeAPIListener.OnPositionsUpdated(this, new List<pbPositionInfo> { positionInfo });
                                }
                            }
                            // Moves the bytes after this frame to the front. With Position 50 and
                            // payloadLength 30, 8 bytes remain; they go to offsets 0 to 7 and
                            // Position becomes 8. Position, not Length, marks the end of unread data.
                            // Length stays at its high-water mark and later writes overwrite from
                            // Position.
                            for (int i = 0; i < memStream.Position - 12 - payloadLength; i++)
                            {
                                buffer[i] = buffer[i + 12 + payloadLength];
                            }
                            memStream.Position = memStream.Position - 12 - payloadLength;
                        }

                    }
                    else
                    {
                        break;
                    }
                }
                // A fresh chunk buffer for each read; the MemoryStream carries any partial frame
                // into the next callback.
                byte[] bufferNew = new byte[BUFFERSIZE];
                BeginReadInfo readInfoNew = new BeginReadInfo(netStream, client, bufferNew, memStream);
                netStream.BeginRead(bufferNew, 0, bufferNew.Length, ProcessTradeMessage, readInfoNew);
            }
            catch(System.IO.IOException ex)
            {
                // An IOException from EndRead is traced only through its inner exception. The read
                // chain stops here, and the checker's keep-alive and connection tests are what
                // bring the link back.
                if (ex.InnerException != null)
                {
                    Trace.TraceError("{0}\r\n{1}", ex.InnerException.Message, ex.InnerException.StackTrace);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("{0}\r\n{1}", ex.Message, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Trace.TraceError("{0}\r\n{1}", ex.InnerException.Message, ex.InnerException.StackTrace);
                }
            }
        }

        /// <summary>
        /// Applies one key/value pair to orderInfo. Unknown keys and unknown codes leave the object
        /// unchanged, so a field keeps its default unless a recognized value arrives. Quantity and
        /// AmountFilled treat an empty value as 0, but int.Parse throws on other non-numeric text,
        /// which ends the read chain through the caller's catch.
        /// </summary>
        private void GenerateOrderInfo(string orderKey, string orderValue, pbOrderInfo orderInfo)
        {
            if (string.IsNullOrEmpty(orderKey))
            {
                return;
            }
            switch (orderKey)
            {
                case "ClientOrderID":
                    {
                        orderInfo.ClientOrderID = orderValue;
                        break;
                    }
                case "ServerOrderID":
                    {
                        orderInfo.OrderID = orderValue;
                        break;
                    }
                case "Contract":
                    {
                        // Contract is exchange\contract\date. Fewer than three parts leave the
                        // three names unset; more than three use the first three.
                        string[] contract = orderValue.Split('\\');
                        if (contract.Length >= 3)
                        {
                            orderInfo.ExchangeName = contract[0];
                            orderInfo.ContractName = contract[1];
                            orderInfo.ContractDate = contract[2];
                        }
                        break;
                    }
                case "Account":
                    {
                        orderInfo.TraderAccount = orderValue;
                        break;
                    }
                case "BuySell":
                    {
                        // Only the exact strings Buy and Sell are recognized; any other value
                        // leaves Side as it was.
                        if ("Buy" == orderValue)
                        {
                            orderInfo.Side = OrderSides.BUY;
                        }
                        else if ("Sell" == orderValue)
                        {
                            orderInfo.Side = OrderSides.SELL;
                        }
                        break;
                    }
                case "Status":
                    {
                        // Eight status words are mapped. Any other word leaves Status as it was.
                        switch (orderValue)
                        {
                            case "Filled":
                                {
                                    orderInfo.Status = OrderStates.FILLED;
                                    break;
                                }
                            case "Cancelled":
                                {
                                    orderInfo.Status = OrderStates.CANCELLED;
                                    break;
                                }
                            case "Rejected":
                                {
                                    orderInfo.Status = OrderStates.REJECTED;
                                    break;
                                }
                            case "Working":
                                {
                                    orderInfo.Status = OrderStates.WORKING;
                                    break;
                                }
                            case "Queued":
                                {
                                    orderInfo.Status = OrderStates.QUEUED;
                                    break;
                                }
                            case "Sent":
                                {
                                    orderInfo.Status = OrderStates.SENT;
                                    break;
                                }
                            case "AmendPending":
                                {
                                    orderInfo.Status = OrderStates.AMEND_PENDING;
                                    break;
                                }
                            case "CancelPending":
                                {
                                    orderInfo.Status = OrderStates.CANCEL_PENDING;
                                    break;
                                }
                        }
                        break;
                    }
                case "Quantity":
                    {
                        orderInfo.Lots = orderValue=="" ? 0 : int.Parse(orderValue);
                        break;
                    }
                case "Price1":
                    {
                        orderInfo.Price1 = orderValue;
                        break;
                    }
                case "Price2":
                    {
                        orderInfo.Price2 = orderValue;
                        break;
                    }
                case "AmountFilled":
                    {
                        orderInfo.AmountFilled = orderValue=="" ? 0 : int.Parse(orderValue);
                        break;
                    }
                case "AveragePrice":
                    {
                        orderInfo.AveragePrice = orderValue;
                        break;
                    }
                case "OpenClose":
                    {
                        // Reads back the same one-letter codes TranslateOCFlag writes: O, C, T and
                        // A.
                        switch (orderValue)
                        {
                            case "O":
                                {
                                    orderInfo.OpenClose = OrderOpenOrClose.OPEN;
                                    break;
                                }
                            case "C":
                                {
                                    orderInfo.OpenClose = OrderOpenOrClose.CLOSE;
                                    break;
                                }
                            case "T":
                                {
                                    orderInfo.OpenClose = OrderOpenOrClose.CLOSE_TODAY;
                                    break;
                                }
                            case "A":
                                {
                                    orderInfo.OpenClose = OrderOpenOrClose.AUTO;
                                    break;
                                }
                        }
                        break;
                    }
                case "HedgeType":
                    {
                        // Reads back the same codes TranslateHedgeFlag writes: S, H and A.
                        switch (orderValue)
                        {
                            case "S":
                                {
                                    orderInfo.HedgeFlag = PositionType.SPECULATION;
                                    break;
                                }
                            case "H":
                                {
                                    orderInfo.HedgeFlag = PositionType.HEDGING;
                                    break;
                                }
                            case "A":
                                {
                                    orderInfo.HedgeFlag = PositionType.ARBITRAGE;
                                    break;
                                }
                        }
                        break;
                    }
                case "Error":
                    {
                        // The gateway's Error text is kept as the non-execution reason.
                        orderInfo.NonExecReason = orderValue;
                        break;
                    }
                case "OrderType":
                    {
                        orderInfo.Type = GetOrderType(orderValue);
                        break;
                    }
                case "RelatedOrder":
                    {
                        orderInfo.RelatedOrder = orderValue;
                        break;
                    }
                case "C-Strategy":
                    {
                        orderInfo.SyradexStrategy = orderValue;
                        break;
                    }
            }
        }

        /// <summary>
        /// 获取报单价格条件
        /// </summary>
        private OrderTypes GetOrderType(string orderValue)
        {
            // Maps the gateway's order type words. Stop becomes STOP_MARKET and StopLimit becomes
            // STOP_LIMIT. Anything else, an empty value included, becomes INVALID.
            switch (orderValue)
            {
                case "Market":
                    {
                        return OrderTypes.MARKET;
                    }
                case "Limit":
                    {
                        return OrderTypes.LIMIT;
                    }
                case "Stop":
                    {
                        return OrderTypes.STOP_MARKET;
                    }
                case "StopLimit":
                    {
                        return OrderTypes.STOP_LIMIT;
                    }
                default:
                    {
                        return OrderTypes.INVALID;
                    }
            }
        }

        /// <summary>
        /// Fill counterpart of GenerateOrderInfo, with the same Contract, BuySell, OpenClose and
        /// HedgeType handling plus FillID, Price and FilledTime. An empty Quantity gives 0, and
        /// other non-numeric text throws.
        /// </summary>
        private void GenerateFillInfo(string fillKey, string fillValue, pbFillInfo fillInfo)
        {
            if (string.IsNullOrEmpty(fillKey))
            {
                return;
            }
            switch (fillKey)
            {
                case "FillID":
                    {
                        fillInfo.FillID = fillValue;
                        break;
                    }
                case "ClientOrderID":
                    {
                        fillInfo.ClientOrderID = fillValue;
                        break;
                    }
                case "ServerOrderID":
                    {
                        fillInfo.OrderID = fillValue;
                        break;
                    }
                case "Contract":
                    {
                        string[] contract = fillValue.Split('\\');
                        if (contract.Length >= 3)
                        {
                            fillInfo.ExchangeName = contract[0];
                            fillInfo.ContractName = contract[1];
                            fillInfo.ContractDate = contract[2];
                        }
                        break;
                    }
                case "Account":
                    {
                        fillInfo.TraderAccount = fillValue;
                        break;
                    }
                case "BuySell":
                    {
                        if ("Buy" == fillValue)
                        {
                            fillInfo.Side = OrderSides.BUY;
                        }
                        else if ("Sell" == fillValue)
                        {
                            fillInfo.Side = OrderSides.SELL;
                        }
                        break;
                    }
                case "Quantity":
                    {
                        fillInfo.Lots = fillValue=="" ? 0 : int.Parse(fillValue);
                        break;
                    }
                case "Price":
                    {
                        fillInfo.Price = fillValue;
                        break;
                    }
                case "FilledTime":
                    {
                        // Parses with a fresh DateTimeFormatInfo, which carries invariant
                        // settings, and its short date pattern set to HH:mm:ss. A time-only value
                        // such as 09:30:15 gives that time on the current date. Text that cannot
                        // be parsed throws and ends the read chain through the caller's catch.
                        DateTimeFormatInfo dft = new DateTimeFormatInfo();
                        dft.ShortDatePattern = "HH:mm:ss";
                        fillInfo.FilledTime = Convert.ToDateTime(fillValue, dft);
                        break;
                    }
                case "OpenClose":
                    {
                        switch (fillValue)
                        {
                            case "O":
                                {
                                    fillInfo.OpenClose = OrderOpenOrClose.OPEN;
                                    break;
                                }
                            case "C":
                                {
                                    fillInfo.OpenClose = OrderOpenOrClose.CLOSE;
                                    break;
                                }
                            case "T":
                                {
                                    fillInfo.OpenClose = OrderOpenOrClose.CLOSE_TODAY;
                                    break;
                                }
                            case "A":
                                {
                                    fillInfo.OpenClose = OrderOpenOrClose.AUTO;
                                    break;
                                }
                        }
                        break;
                    }
                case "HedgeType":
                    {
                        switch (fillValue)
                        {
                            case "S":
                                {
                                    fillInfo.HedgeFlag = PositionType.SPECULATION;
                                    break;
                                }
                            case "H":
                                {
                                    fillInfo.HedgeFlag = PositionType.HEDGING;
                                    break;
                                }
                            case "A":
                                {
                                    fillInfo.HedgeFlag = PositionType.ARBITRAGE;
                                    break;
                                }
                        }
                        break;
                    }
                case "C-Strategy":
                    {
                        fillInfo.SyradexStrategy = fillValue;
                        break;
                    }
            }
        }

        /// <summary>
        /// Account figures use double.TryParse with the current culture. A value that does not
        /// parse is skipped and the property keeps its value, so unlike the order and fill helpers,
        /// a bad number here never throws. Margin fills UsedMargin and ClosePL fills ClosedPL.
        /// </summary>
        private void GenerateAccountInfo(string accountKey, string accountValue, pbAccountInfo accountInfo)
        {
            if (string.IsNullOrEmpty(accountKey))
            {
                return;
            }
            switch (accountKey)
            {
                case "Account":
                    {
                        accountInfo.TraderAccount = accountValue;
                        break;
                    }
                case "Balance":
                    {
                        double balance;
                        if (double.TryParse(accountValue, out balance))
                        {
                            accountInfo.Balance = balance;
                        }
                        break;
                    }
                case "Margin":
                    {
                        double used;
                        if (double.TryParse(accountValue, out used))
                        {
                            accountInfo.UsedMargin = used;
                        }
                        break;
                    }
                case "Cash":
                    {
                        double cash;
                        if (double.TryParse(accountValue, out cash))
                        {
                            accountInfo.Cash = cash;
                        }
                        break;
                    }
                case "UnPL":
                    {
                        double unpl;
                        if (double.TryParse(accountValue, out unpl))
                        {
                            accountInfo.UnPL = unpl;
                        }
                        break;
                    }
                case "ClosePL":
                    {
                        double closedpl;
                        if (double.TryParse(accountValue, out closedpl))
                        {
                            accountInfo.ClosedPL = closedpl;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds the strategy-book list from a flat run of pairs in which C-Book and C-Strategy
        /// describe the current item and NextItem closes it.
        /// </summary>
        private void GenerateSyradexBookStrategyItems(string syradexBookStrategyItemKey, string syradexBookStrategyItemValue,
            List<pbSyradexStrategyBook> newSyradexBookStrategyCollection, pbSyradexStrategyBook newSyradexBookStrategyItem)
        {
            if (string.IsNullOrEmpty(syradexBookStrategyItemKey))
            {
                return;
            }
            switch (syradexBookStrategyItemKey)
            {
                case "C-Book":
                    {
                        newSyradexBookStrategyItem.StrategyBook = syradexBookStrategyItemValue;
                        break;
                    }
                case "C-Strategy":
                    {
                        newSyradexBookStrategyItem.StrategyID = syradexBookStrategyItemValue;
                        break;
                    }
                // NextItem copies the current book and strategy into a new object and adds it to
                // the collection. The reset that follows replaces only this method's parameter, so
                // the caller keeps passing the same working item and a value not sent again
                // carries into the next entry. C-Book=B1, C-Strategy=S1, NextItem, C-Strategy=S2,
                // NextItem yields (B1,S1) and (B1,S2). Pairs after the last NextItem are not
                // added.
                case "NextItem":
                    {
                        pbSyradexStrategyBook syradexBookStrategyItem = new pbSyradexStrategyBook();
                        syradexBookStrategyItem.StrategyBook = newSyradexBookStrategyItem.StrategyBook;
                        syradexBookStrategyItem.StrategyID = newSyradexBookStrategyItem.StrategyID;
                        newSyradexBookStrategyCollection.Add(syradexBookStrategyItem);
                        newSyradexBookStrategyItem = new pbSyradexStrategyBook();
                        break;
                    }
            }
        }

        /// <summary>
        /// Like the account helper, counts and prices use TryParse and skip bad values. Contract
        /// here needs exactly three backslash-separated parts, where the order, fill and price
        /// helpers accept three or more.
        /// </summary>
        private void GeneratePositionInfo(string positionKey, string positionValue, pbPositionInfo positionInfo)
        {
            if (string.IsNullOrEmpty(positionKey))
            {
                return;
            }
            switch (positionKey)
            {
                case "Account":
                    {
                        positionInfo.TraderAccount = positionValue;
                        break;
                    }
                case "Contract":
                    {
                        string[] contract = positionValue.Split('\\');
                        if(contract.Length == 3){
                            positionInfo.ExchangeName = contract[0];
                            positionInfo.ContractName = contract[1];
                            positionInfo.ContractDate = contract[2];
                        }
                        break;
                    }
                case "HedgeType":
                    {
                        switch (positionValue)
                        {
                            case "S":
                                {
                                    positionInfo.HedgeFlag = PositionType.SPECULATION;
                                    break;
                                }
                            case "H":
                                {
                                    positionInfo.HedgeFlag = PositionType.HEDGING;
                                    break;
                                }
                            case "A":
                                {
                                    positionInfo.HedgeFlag = PositionType.ARBITRAGE;
                                    break;
                                }
                        }
                        break;
                    }
                case "Buys":
                    {
                        int buys;
                        if (int.TryParse(positionValue, out buys))
                        {
                            positionInfo.Buys = buys;
                        }
                        break;
                    }
                case "Sells":
                    {
                        int sells;
                        if (int.TryParse(positionValue, out sells))
                        {
                            positionInfo.Sells = sells;
                        }
                        break;
                    }
                case "PrevBuys":
                    {
                        int prevBuys;
                        if (int.TryParse(positionValue, out prevBuys))
                        {
                            positionInfo.PrevBuys = prevBuys;
                        }
                        break;
                    }
                case "PrevSells":
                    {
                        int prevSells;
                        if (int.TryParse(positionValue, out prevSells))
                        {
                            positionInfo.PrevSells = prevSells;
                        }
                        break;
                    }
                case "BuyAveragePrice":
                    {
                        double buyPrice;
                        if (double.TryParse(positionValue, out buyPrice))
                        {
                            positionInfo.BuyAveragePrice = buyPrice;
                        }
                        break;
                    }
                case "SellAveragePrice":
                    {
                        double sellPrice;
                        if (double.TryParse(positionValue, out sellPrice))
                        {
                            positionInfo.SellAveragePrice = sellPrice;
                        }
                        break;
                    }
                case "ClosedPL":
                    {
                        double closedPL;
                        if (double.TryParse(positionValue, out closedPL))
                        {
                            positionInfo.ClosedPL = closedPL;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Market counterpart of ProcessTradeMessage, with the same framing, ACKKeepAlive handling,
        /// stale-client check and end-of-chain cases, calling OnPriceDisconnected when the gateway
        /// closes. Only PriceUpdate messages are turned into objects; every other frame is consumed
        /// and dropped.
        /// </summary>
        private void ProcessMarketMessage(IAsyncResult iar)
        {
            BeginReadInfo readInfo = iar.AsyncState as BeginReadInfo;
            if (readInfo == null)
            {
                return;
            }
            lastMarketReceiveTime = DateTime.Now;
            byte[] byteArray = readInfo.ByteArray;
            NetworkStream netStream = readInfo.NetStream;
            MemoryStream memStream = readInfo.MemStream;
            TcpClient client = readInfo.Client;
            // A callback from a replaced market client ends its chain here without reading
            // further.
            if (client != marketClient)
            {
                return;
            }
            try
            {
                int counts = netStream.EndRead(iar);
                if (counts == 0)
                {
                    client.Close();
                    itradeAPIListener.OnPriceDisconnected(this);
                    return;
                }
                memStream.Write(byteArray, 0, counts);
                byte[] buffer = memStream.GetBuffer();
                while (true)
                {
                    int payloadLength = 0;
                    if (memStream.Position >= 12)
                    {
                        payloadLength = int.Parse(Encoding.UTF8.GetString(buffer, 1, 10));
                    }
                    if (payloadLength > 0 && (memStream.Position - 12 >= payloadLength))
                    {
                        string message = Encoding.UTF8.GetString(buffer, 12, payloadLength - 1);
                        if (message.StartsWith("ACKKeepAlive"))
                        {
                            // Sets the flag the market checker tests after its keep-alive wait.
                            isMarketConnectedByCheck = true;
                            for (int i = 0; i < memStream.Position - 12 - payloadLength; i++)
                            {
                                buffer[i] = buffer[i + 12 + payloadLength];
                            }
                            memStream.Position = memStream.Position - 12 - payloadLength;
                        }
                        else
                        {
                            // Splits on '=' and the field delimiter in one pass, so keys and
                            // values alternate from index 1 only while no value contains '='.
                            // Contract=X\Y\Z and Last=2,101 give the parts PriceUpdate | Contract
                            // | X\Y\Z | Last | 2,101.
                            string[] messages = message.Split(new char[] { '=', FIELD_DELIMITER });
                            if (messages[0] == "PriceUpdate")
                            {
                                // Every price item and both depth lists are created up front.
                                // GeneratePriceInfo can then set fields without null checks, and
                                // the listener gets non-null members even for fields the message
                                // lacked.
                                pbPriceInfo priceInfo = new pbPriceInfo();
                                priceInfo.Last = new pbPriceItem();
                                priceInfo.Low = new pbPriceItem();
                                priceInfo.High = new pbPriceItem();
                                priceInfo.Total = new pbPriceItem();
                                priceInfo.Opening = new pbPriceItem();
                                priceInfo.Closing = new pbPriceItem();
                                priceInfo.BidDOM = new List<pbPriceItem>();
                                priceInfo.OfferDOM = new List<pbPriceItem>();
                                priceInfo.Settlement = new pbPriceItem();
                                for (int i = 1; i + 1 < messages.Length; i = i + 2)
                                {
                                    GeneratePriceInfo(messages[i], messages[i + 1], priceInfo);
                                }
                                // Delivered only when a Contract with at least three parts was
                                // present.
                                if (null != priceInfo.ExchangeName)
                                {
                                    itradeAPIListener.OnPriceUpdated(this, priceInfo);
                                }

                            }
                            //PriceUpdate%Contract=TOCOM\GOLD\201109%Last=114-70,102915%Bid=113-1,100104,114-80,100100%Offer=114-100,100034,114-130,100086%Open=%High=116-1%Low=111-0%Close=%Total=1346596%DeleteState=

                            for (int i = 0; i < memStream.Position - 12 - payloadLength; i++)
                            {
                                buffer[i] = buffer[i + 12 + payloadLength];
                            }
                            memStream.Position = memStream.Position - 12 - payloadLength;
                        }

                    }
                    else
                    {
                        break;
                    }
                }
                byte[] bufferNew = new byte[BUFFERSIZE];
                BeginReadInfo readInfoNew = new BeginReadInfo(netStream, client, bufferNew , memStream);
                netStream.BeginRead(bufferNew, 0, bufferNew.Length, ProcessMarketMessage , readInfoNew);
            }
            catch (System.IO.IOException)
            {
                // Logs a fixed message without the exception details; as on the trade side, the
                // read chain stops here.
                Trace.WriteLine("IOException in ProcessMarketMessage And ConnectTrade ");
            }
            catch (Exception ex)
            {
                Trace.TraceError("{0}\r\n{1}", ex.Message, ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Trace.TraceError("{0}\r\n{1}", ex.InnerException.Message, ex.InnerException.StackTrace);
                }
            }
        }

        /// <summary>
        /// Applies one price field to priceInfo. Unknown keys are ignored. Numeric volumes are
        /// converted and throw on bad text, which ends the read chain through the caller's catch.
        /// Prices stay text.
        /// </summary>
        private void GeneratePriceInfo(string priceKey, string priceValue, pbPriceInfo priceInfo)
        {
            if (string.IsNullOrEmpty(priceKey))
            {
                return;
            }
            switch (priceKey)
            {
                case "Contract":
                    {
                        string[] contract = priceValue.Split('\\');
                        if (contract.Length >= 3)
                        {
                            priceInfo.ExchangeName = contract[0];
                            priceInfo.ContractName = contract[1];
                            priceInfo.ContractDate = contract[2];
                        }
                        break;
                    }
                case "Bid":
                    {
                        // Bid is a comma list alternating volume and price: 3,100,5,99 adds the
                        // levels (3, 100) and (5, 99) in that order. An empty volume gives volume
                        // 0 and an empty price, so an empty Bid value adds one empty level. An odd
                        // count leaves the last level's price empty. Convert.ToUInt32 throws on a
                        // negative or non-numeric volume.
                        string[] bidDOM = priceValue.Split(',');
                        for (int i = 0; i < bidDOM.Length; i=i+2)
                        {
                            pbPriceItem item = new pbPriceItem();

                            item.Volume = bidDOM[i]==""?0 : Convert.ToUInt32(bidDOM[i]);
                            item.Price = (bidDOM[i] == "" || i + 1 >= bidDOM.Length) ? "" :bidDOM[i + 1];
                            priceInfo.BidDOM.Add(item);
                        }
                        break;
                    }
                case "Offer":
                    {
                        // Offer is parsed exactly like Bid, into OfferDOM.
                        string[] offerDOM = priceValue.Split(',');
                        for (int i = 0; i < offerDOM.Length; i = i + 2)
                        {
                            pbPriceItem item = new pbPriceItem();

                            item.Volume = offerDOM[i]==""?0: Convert.ToUInt32(offerDOM[i]);
                            item.Price = (offerDOM[i] == "" || i + 1 >= offerDOM.Length) ? "" : offerDOM[i + 1];
                            priceInfo.OfferDOM.Add(item);
                        }
                        break;
                    }
                case "Last":
                    {
                        // Last is volume,price: 2,101 sets volume 2 and price 101. An empty value
                        // leaves Last untouched. A value with no comma sets the volume and an
                        // empty price.
                        if (!string.IsNullOrEmpty(priceValue))
                        {
                            string[] last = priceValue.Split(',');
                            priceInfo.Last.Volume = last[0]=="" ? 0 : Convert.ToUInt32(last[0]);
                            priceInfo.Last.Price = last.Length > 1 ? last[1] : "";
                        }
                        break;
                    }
                case "Low":
                    {
                        // Low, High, Open, Close and Settlement carry only a price, stored as the
                        // text received.
                        priceInfo.Low.Price = priceValue;
                        break;
                    }
                case "High":
                    {
                        priceInfo.High.Price = priceValue;
                        break;
                    }
                case "Open":
                    {
                        priceInfo.Opening.Price = priceValue;
                        break;
                    }
                case "Close":
                    {
                        priceInfo.Closing.Price = priceValue;
                        break;
                    }
                case "Settlement":
                    {
                        priceInfo.Settlement.Price = priceValue;
                        break;
                    }
                case "Total":
                    {
                        // Total is read as a signed int and its absolute value is stored as the
                        // volume, so -5 and 5 both give 5. Text outside the int range throws.
                        int total = priceValue == "" ? 0 : Math.Abs(Convert.ToInt32(priceValue));
                        priceInfo.Total.Volume = (uint)total;
                        break;
                    }
                case "Timestamp":
                    {
                        // Same time-only parsing as FilledTime: a value like 09:30:15 lands on the
                        // current date.
                        DateTimeFormatInfo dft = new DateTimeFormatInfo();
                        dft.ShortDatePattern = "HH:mm:ss";
                        priceInfo.Timestamp = Convert.ToDateTime(priceValue, dft);
                        break;
                    }
            }
        }

        /// <summary>
        /// Outgoing hedge code. ARBITRAGE gives A, HEDGING gives H, and every other value,
        /// SPECULATION included, gives S. Incoming HedgeType values map these letters back.
        /// </summary>
        private string TranslateHedgeFlag(PositionType hedgeFlag)
        {
            string HF = "S";
            if (hedgeFlag == PositionType.ARBITRAGE)
            {
                HF = "A";
            }
            else if (hedgeFlag == PositionType.HEDGING)
            {
                HF = "H";
            }
            else
            {
                HF = "S";
            }
            return HF;
        }

        /// <summary>
        /// Used by both AddOrder overloads; the list overload calls it once per element and joins
        /// the codes with '|'.
        /// </summary>
        private string TranslateOCFlag(OrderOpenOrClose OC)
        {
            // Anything other than OPEN, CLOSE and CLOSE_TODAY goes out as "A", the code that
            // incoming OpenClose values map back to AUTO.
            string OCflag = "A";
            if (OC == OrderOpenOrClose.OPEN)
            {
                OCflag = "O";
            }
            else if (OC == OrderOpenOrClose.CLOSE)
            {
                OCflag = "C";
            }
            else if (OC == OrderOpenOrClose.CLOSE_TODAY)
            {
                OCflag = "T";
            }
            else
            {
                OCflag = "A";
            }
            return OCflag;
        }

        #region those of no use
        /// <summary>
        /// 连接交易
        /// </summary>
        public ReturnedStatus Connect(string hostAddress, string hostPort, string priceAddress, string pricePort)
        {
            // Returns success without connecting. Links are opened only through ConnectTrade,
            // ConnectMarket and the checker threads.
            return new ReturnedStatus(true, TradeAPIErrors.API_no_error, string.Empty);
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="userID">用户名</param>
        /// <param name="password">用户密码</param>
        /// <param name="newPassword">新密码</param>
        /// <param name="timeout">超时时间</param>
        public ReturnedStatus Login(string userID, string password, string newPassword, int timeout)
        {
            // Returns success at once; none of the arguments is sent to the gateway.
            return new ReturnedStatus(true, TradeAPIErrors.API_no_error, string.Empty);
        }

        public void OTPResponse(string otp)
        {
        }
        
        public void Logout()
        {
        }

        /// <summary>
        /// Reports amendment as supported for any exchange name.
        /// </summary>
        public bool CanAmend(string exchangeName)
        {
            return true;
        }
        
        public void ResolveSymbol(string exchangeName, string contractName, string contractDate)
        {
       
        }
        public void FlushLog()
        {
        }

        /// <summary>
        /// Returns success without writing a frame. The six-argument AmendOrder is the one that
        /// sends an AmendOrder frame.
        /// </summary>
        public ReturnedStatus AmendOrder(string orderID, string traderAccount, string exchangeName, string contractName, string contractDate, OrderTypes orderType, int lots, string price1, string price2, Dictionary<string, string> options)
        {
            return new ReturnedStatus(true, TradeAPIErrors.API_no_error, string.Empty);
        }

        /// <summary>
        /// Returns success without writing a frame. CancelOrder with a single argument is the one
        /// that sends CancelOrder.
        /// </summary>
        public ReturnedStatus CancelOrder(string orderID, Dictionary<string, string> options)
        {
            return new ReturnedStatus(true, TradeAPIErrors.API_no_error, string.Empty);
        }
        #endregion

        /// <summary>
        /// A connection request queued for a checker thread. When IsWantToDisconnect is true the
        /// request means close, and IP and Port are ignored.
        /// </summary>
        class SocketConnection
        {
            public string IP { get; set; }
            public int Port { get; set; }
            public bool IsWantToDisconnect { get; set; }
            public SocketConnection(string ip , int port , bool isDisconn)
            {
                IP=ip;
                Port=port;
                IsWantToDisconnect=isDisconn;
            }
        }

        /// <summary>
        /// State carried through one asynchronous read: the stream and client it was started on,
        /// the chunk buffer BeginRead fills, and the MemoryStream that accumulates partial frames.
        /// Client lets a callback tell whether its connection is still the current one. MemStream
        /// is one object for all reads of a connection, while ByteArray is new for each read.
        /// </summary>
        class BeginReadInfo
        {
            public NetworkStream NetStream { get; set; }
            public MemoryStream MemStream { get; set; }
            public byte[] ByteArray { get; set; }
            public TcpClient Client { get; set; }
            public BeginReadInfo(NetworkStream netStream , TcpClient client , byte[] bytes, MemoryStream memStream)
            {
                NetStream=netStream;
                Client=client;
                ByteArray=bytes;
                MemStream=memStream;
            }
        }

        /// <summary>
        /// Prefix and seed form client order IDs as prefix-seed. The seed is read and incremented
        /// only inside the AddOrder overloads under APILock.
        /// </summary>
        private string oidPrefix;//报单编号前缀
        private int oidSeed; //报单编号种子
        /// <summary>
        /// Replaced by the trade checker on each reconnect, and set to null only after a close
        /// request. The read callbacks compare their client against it to drop callbacks from
        /// replaced connections.
        /// </summary>
        private TcpClient tradeClient;

        private TcpClient marketClient;

        /// <summary>
        /// Null until the first successful trade connect. The order calls test it before writing,
        /// and DoConnectTrade replaces it together with tradeClient.
        /// </summary>
        private NetworkStream tradeStream;

        private NetworkStream marketStream;

        private string tradeIP;
        private int tradePort;
        private string marketIP;
        private int marketPort;
        /// <summary>
        /// Set false by a checker just before it sends a keep-alive and set true by the read
        /// callback on ACKKeepAlive; the checker reads it after its wait.
        /// </summary>
        private bool isMarketConnectedByCheck;
        private bool isTradeConnectedByCheck;
        private int timeForKeepAlive;
        private int checkIntervals;
        /// <summary>
        /// Set at the start of every completed read on that link. The checker sends a keep-alive
        /// once the value is timeForKeepAlive seconds old.
        /// </summary>
        private DateTime lastMarketReceiveTime;
        private DateTime lastTradeReceiveTime;
        /// <summary>
        /// Deadlines computed when a keep-alive is sent; they are used only in the timeout trace
        /// message.
        /// </summary>
        private DateTime timeOutOfTrade;
        private DateTime timeOutOfMarket;
        /// <summary>
        /// Started on the first ConnectMarket and ConnectTrade calls, then run their loops for the
        /// life of the process.
        /// </summary>
        private Thread marketCheck;
        private Thread tradeCheck;
        TradingPlatformCommons.ITradeAPIListener itradeAPIListener;

        /// <summary>
        /// 各类数据大小设定
        /// </summary>
        private const int BUFFERSIZE = 10240;

        /// <summary>
        /// Maps exchange\contract\date to the number of SubscribePrice calls not yet matched by
        /// UnsubscribePrice. A key is present only while its count is at least 1. Guarded by its
        /// own lock, which is always taken inside APILock.
        /// </summary>
        private Dictionary<string, int> subscriptionCounts;
    }
}
