// A stand-in for the trading gateway, not the gateway. It speaks only what Tradexapi writes and
// reads, on 127.0.0.1: it keeps orders, answers them, fills MARKET orders at the last price it
// holds and sums positions from those fills. Prices, accounts and anything else the exchange or
// the broker would send are typed on its console by whoever runs it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Gateway
{
    class Connection
    {
        public string Side;
        public NetworkStream Stream;
        public HashSet<string> Contracts = new HashSet<string>();
    }

    class Order
    {
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public string Status;
    }

    class Position
    {
        public string Account, Contract, HedgeType;
        public int Buys, Sells;
        public decimal BuyValue, SellValue;
    }

    static class Program
    {
        const char FIELD_DELIMITER = '\x01';
        const char SECOND_LEVEL_FIELD_DELIMITER = '\x02';
        static readonly object gate = new object();
        static readonly List<Connection> connections = new List<Connection>();
        static readonly Dictionary<string, Order> orders = new Dictionary<string, Order>();
        static readonly List<Position> positions = new List<Position>();
        // Contract to its latest PriceUpdate line, and to the price of that line's Last.
        static readonly Dictionary<string, string> priceLines = new Dictionary<string, string>();
        static readonly Dictionary<string, string> lastPrices = new Dictionary<string, string>();
        // The order types as SendOrder and AmendOrder name them, and as OrderUpdate names them.
        static readonly Dictionary<string, string> types = new Dictionary<string, string> { { "LIMIT", "Limit" }, { "MARKET", "Market" }, { "STOP_MARKET", "Stop" }, { "STOP_LIMIT", "StopLimit" } };
        static int serverOrderSeed, fillSeed;

        static int Main(string[] args)
        {
            int tradePort, marketPort;
            if (args.Length != 2 || !int.TryParse(args[0], out tradePort) || !int.TryParse(args[1], out marketPort))
            {
                Console.Error.WriteLine("usage: Gateway <trade port> <market port>");
                return 2;
            }
            Listen("trade", tradePort);
            Listen("market", marketPort);
            Console.WriteLine("stand-in gateway: trade on 127.0.0.1:{0}, market on 127.0.0.1:{1}", tradePort, marketPort);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    lock (gate)
                    {
                        FromConsole(line.Trim().Replace('|', FIELD_DELIMITER));
                    }
                }
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static void Listen(string side, int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Connection connection = new Connection { Side = side, Stream = client.GetStream() };
                    new Thread(() => Serve(connection, client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        static void Serve(Connection connection, TcpClient client)
        {
            Console.WriteLine("{0}: connected from {1}", connection.Side, client.Client.RemoteEndPoint);
            lock (gate)
            {
                connections.Add(connection);
                if (connection.Side == "trade")
                {
                    foreach (Position position in positions)
                    {
                        Send(connection, PositionUpdate(position));
                    }
                    Send(connection, "SnapshotDone");
                }
            }
            try
            {
                string message;
                while ((message = ReadFrame(connection.Stream)) != null)
                {
                    lock (gate)
                    {
                        Console.WriteLine("{0} < {1}", connection.Side, message.Replace(FIELD_DELIMITER, '|'));
                        Handle(connection, message);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}: {1}", connection.Side, ex.Message);
            }
            lock (gate)
            {
                connections.Remove(connection);
            }
            client.Close();
            Console.WriteLine("{0}: disconnected", connection.Side);
        }

        /// <summary>Reads one frame and returns its payload without the trailing '\n'; null at the end.</summary>
        static string ReadFrame(NetworkStream stream)
        {
            byte[] header = ReadBytes(stream, 12);
            if (header == null)
            {
                return null;
            }
            string head = Encoding.ASCII.GetString(header);
            int length;
            if (head[0] != '#' || head[11] != '#' || !int.TryParse(head.Substring(1, 10), out length) || length < 1)
            {
                throw new Exception("bad frame header " + head);
            }
            byte[] payload = ReadBytes(stream, length);
            return payload == null ? null : Encoding.UTF8.GetString(payload, 0, length - 1);
        }

        static byte[] ReadBytes(NetworkStream stream, int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0; read < count; )
            {
                int n = stream.Read(bytes, read, count - read);
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return bytes;
        }

        static void Send(Connection connection, string message)
        {
            string payload = message + "\n";
            byte[] bytes = Encoding.UTF8.GetBytes("#" + Encoding.UTF8.GetByteCount(payload).ToString("0000000000") + "#" + payload);
            try
            {
                connection.Stream.Write(bytes, 0, bytes.Length);
                Console.WriteLine("{0} > {1}", connection.Side, message.Replace(FIELD_DELIMITER, '|'));
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}: not sent, {1}", connection.Side, ex.Message);
            }
        }

        /// <summary>The fields after the message type, each split at its first '='.</summary>
        static Dictionary<string, string> Fields(string message)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string field in message.Split(FIELD_DELIMITER).Skip(1))
            {
                string[] pair = field.Split(new char[] { '=' }, 2);
                fields[pair[0]] = pair.Length > 1 ? pair[1] : string.Empty;
            }
            return fields;
        }

        static string Field(Dictionary<string, string> fields, string key)
        {
            string value;
            return fields.TryGetValue(key, out value) ? value : null;
        }

        static void Handle(Connection connection, string message)
        {
            string type = message.Split(FIELD_DELIMITER)[0];
            Dictionary<string, string> fields = Fields(message);
            string contract = Field(fields, "Contract");
            if (type == "KeepAlive")
            {
                Send(connection, "ACKKeepAlive");
            }
            else if (connection.Side == "market" && type == "Subscribe" && contract != null)
            {
                connection.Contracts.Add(contract);
                if (priceLines.ContainsKey(contract))
                {
                    Send(connection, priceLines[contract]);
                }
            }
            else if (connection.Side == "market" && type == "Unsubscribe" && contract != null)
            {
                connection.Contracts.Remove(contract);
            }
            else if (connection.Side == "trade" && type == "SendOrder")
            {
                SendOrder(connection, fields);
            }
            else if (connection.Side == "trade" && (type == "AmendOrder" || type == "CancelOrder"))
            {
                string clientOrderID = Field(fields, "ClientOrderID");
                Order order;
                if (clientOrderID == null || !orders.TryGetValue(clientOrderID, out order) || order.Status != "Working")
                {
                    Send(connection, "OrderUpdate" + FIELD_DELIMITER + "ClientOrderID=" + clientOrderID + FIELD_DELIMITER
                        + "Status=Rejected" + FIELD_DELIMITER + "Error=no working order " + clientOrderID);
                }
                else if (type == "CancelOrder")
                {
                    order.Status = "Cancelled";
                    Send(connection, OrderUpdate(order));
                }
                else
                {
                    order.Fields["Quantity"] = Field(fields, "Quantity");
                    if (fields.ContainsKey("OrderType"))
                    {
                        order.Fields["OrderType"] = types.ContainsKey(fields["OrderType"]) ? types[fields["OrderType"]] : fields["OrderType"];
                    }
                    order.Fields["Price1"] = Field(fields, "Price1") ?? string.Empty;
                    order.Fields.Remove("Price2");
                    if (!string.IsNullOrEmpty(Field(fields, "Price2")))
                    {
                        order.Fields["Price2"] = fields["Price2"];
                    }
                    Send(connection, OrderUpdate(order));
                }
            }
        }

        static int Lots(string quantity)
        {
            int lots;
            return int.TryParse(quantity, NumberStyles.None, CultureInfo.InvariantCulture, out lots) ? lots : 0;
        }

        static void SendOrder(Connection connection, Dictionary<string, string> fields)
        {
            Order order = new Order { Status = "Working" };
            string orderType = Field(fields, "OrderType");
            order.Fields["ClientOrderID"] = Field(fields, "ClientOrderID");
            order.Fields["ServerOrderID"] = "S" + (++serverOrderSeed);
            order.Fields["Contract"] = Field(fields, "Contract");
            if (fields.ContainsKey("Account"))
            {
                order.Fields["Account"] = fields["Account"];
            }
            order.Fields["BuySell"] = Field(fields, "BuySell") == "SELL" ? "Sell" : "Buy";
            order.Fields["Quantity"] = Field(fields, "Quantity");
            order.Fields["Price1"] = Field(fields, "Price1");
            if (fields.ContainsKey("Price2"))
            {
                order.Fields["Price2"] = fields["Price2"];
            }
            order.Fields["OrderType"] = orderType != null && types.ContainsKey(orderType) ? types[orderType] : orderType;
            order.Fields["OpenClose"] = Field(fields, "OpenClose");
            order.Fields["HedgeType"] = Field(fields, "HedgeType");
            string[] options = (Field(fields, "Options") ?? string.Empty).Split(SECOND_LEVEL_FIELD_DELIMITER);
            for (int i = 0; i + 1 < options.Length; i += 2)
            {
                if (options[i] == "C-Strategy")
                {
                    order.Fields["C-Strategy"] = options[i + 1];
                }
            }

            string price = null;
            if (orderType == "MARKET")
            {
                price = lastPrices.ContainsKey(order.Fields["Contract"] ?? string.Empty) ? lastPrices[order.Fields["Contract"]] : order.Fields["Price1"];
            }
            string error = null;
            if (Lots(order.Fields["Quantity"]) < 1)
            {
                error = "Quantity must be a whole number above 0";
            }
            else if (orderType == "MARKET" && string.IsNullOrEmpty(price))
            {
                error = "no last price for " + order.Fields["Contract"] + " and no Price1";
            }
            if (error != null)
            {
                order.Status = "Rejected";
                Send(connection, OrderUpdate(order) + FIELD_DELIMITER + "Error=" + error);
                return;
            }
            orders[order.Fields["ClientOrderID"] ?? string.Empty] = order;
            Send(connection, OrderUpdate(order));
            if (orderType == "MARKET")
            {
                Fill(connection, order, price);
            }
        }

        static void Fill(Connection connection, Order order, string price)
        {
            int lots = Lots(order.Fields["Quantity"]);
            string fill = "FillReceived" + FIELD_DELIMITER + "FillID=F" + (++fillSeed);
            foreach (string key in new string[] { "ClientOrderID", "ServerOrderID", "Contract", "Account", "BuySell", "Quantity" })
            {
                fill += FIELD_DELIMITER + key + "=" + Field(order.Fields, key);
            }
            fill += FIELD_DELIMITER + "Price=" + price + FIELD_DELIMITER + "FilledTime=" + DateTime.Now.ToString("HH:mm:ss")
                + FIELD_DELIMITER + "OpenClose=" + order.Fields["OpenClose"] + FIELD_DELIMITER + "HedgeType=" + order.Fields["HedgeType"];
            if (order.Fields.ContainsKey("C-Strategy"))
            {
                fill += FIELD_DELIMITER + "C-Strategy=" + order.Fields["C-Strategy"];
            }
            Send(connection, fill);

            order.Status = "Filled";
            Send(connection, OrderUpdate(order) + FIELD_DELIMITER + "AmountFilled=" + lots + FIELD_DELIMITER + "AveragePrice=" + price);

            string account = Field(order.Fields, "Account") ?? string.Empty;
            Position position = positions.FirstOrDefault(p => p.Account == account && p.Contract == order.Fields["Contract"] && p.HedgeType == order.Fields["HedgeType"]);
            if (position == null)
            {
                position = new Position { Account = account, Contract = order.Fields["Contract"], HedgeType = order.Fields["HedgeType"] };
                positions.Add(position);
            }
            decimal value;
            decimal.TryParse(price, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            if (order.Fields["BuySell"] == "Buy")
            {
                position.Buys += lots;
                position.BuyValue += lots * value;
            }
            else
            {
                position.Sells += lots;
                position.SellValue += lots * value;
            }
            Send(connection, PositionUpdate(position));
        }

        static string OrderUpdate(Order order)
        {
            string message = "OrderUpdate";
            foreach (KeyValuePair<string, string> field in order.Fields)
            {
                message += FIELD_DELIMITER + field.Key + "=" + field.Value;
            }
            return message + FIELD_DELIMITER + "Status=" + order.Status;
        }

        static string PositionUpdate(Position position)
        {
            return "PositionUpdate" + FIELD_DELIMITER + "Account=" + position.Account + FIELD_DELIMITER + "Contract=" + position.Contract
                + FIELD_DELIMITER + "HedgeType=" + position.HedgeType + FIELD_DELIMITER + "Buys=" + position.Buys + FIELD_DELIMITER + "Sells=" + position.Sells
                + FIELD_DELIMITER + "BuyAveragePrice=" + Average(position.BuyValue, position.Buys)
                + FIELD_DELIMITER + "SellAveragePrice=" + Average(position.SellValue, position.Sells);
        }

        static string Average(decimal value, int lots)
        {
            return (lots == 0 ? 0 : value / lots).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A typed line: a PriceUpdate becomes its contract's latest price line and goes to the market
        /// connections subscribed to that contract; any other line goes to every trade connection.
        /// </summary>
        static void FromConsole(string message)
        {
            if (message.StartsWith("PriceUpdate"))
            {
                Dictionary<string, string> fields = Fields(message);
                string contract = Field(fields, "Contract");
                if (contract == null)
                {
                    Console.WriteLine("a PriceUpdate needs a Contract");
                    return;
                }
                priceLines[contract] = message;
                string[] last = (Field(fields, "Last") ?? string.Empty).Split(',');
                if (last.Length > 1 && last[1] != string.Empty)
                {
                    lastPrices[contract] = last[1];
                }
                foreach (Connection connection in connections.Where(c => c.Side == "market" && c.Contracts.Contains(contract)))
                {
                    Send(connection, message);
                }
            }
            else
            {
                foreach (Connection connection in connections.Where(c => c.Side == "trade"))
                {
                    Send(connection, message);
                }
            }
        }
    }
}
