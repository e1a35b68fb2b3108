// The example host: it plays the trading platform's part. It creates Tradexapi with a listener
// that prints every event, and turns each line of standard input into one ITradeAPI call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using CSharpLib;
using Tradex.API.ProtoBufNet;
using TradingPlatformCommons;
using TradingPlatformCommons.Data;

namespace Example
{
    /// <summary>
    /// Each callback writes one console line holding the callback's name, followed by a description
    /// of its payload when there is one.
    /// </summary>
    class PrintingListener : ITradeAPIListener
    {
        public void OnHostConnected(ITradeAPI api) { Print("OnHostConnected"); }
        public void OnHostDisconnected(ITradeAPI api) { Print("OnHostDisconnected"); }
        public void OnPriceConnected(ITradeAPI api) { Print("OnPriceConnected"); }
        public void OnPriceDisconnected(ITradeAPI api) { Print("OnPriceDisconnected"); }
        public void OnReady(ITradeAPI api) { Print("OnReady"); }
        public void OnOrderUpdated(ITradeAPI api, pbOrderInfo orderInfo) { Print("OnOrderUpdated", orderInfo); }
        public void OnFillReceived(ITradeAPI api, pbFillInfo fillInfo) { Print("OnFillReceived", fillInfo); }
        public void OnTraderAccountsAdded(ITradeAPI api, List<pbAccountInfo> accounts) { Print("OnTraderAccountsAdded", accounts); }
        public void OnPositionsUpdated(ITradeAPI api, List<pbPositionInfo> positions) { Print("OnPositionsUpdated", positions); }
        public void OnSyradexBookStrategyCollectionUpdated(ITradeAPI api, List<pbSyradexStrategyBook> strategyBooks) { Print("OnSyradexBookStrategyCollectionUpdated", strategyBooks); }
        public void OnPriceUpdated(ITradeAPI api, pbPriceInfo priceInfo) { Print("OnPriceUpdated", priceInfo); }

        static void Print(string callback, object received = null)
        {
            Console.WriteLine(received == null ? callback : callback + " " + Describe(received));
        }

        /// <summary>
        /// Every property of a pb* object, a list item by item, a pbPriceItem as volume@price.
        /// </summary>
        static string Describe(object value)
        {
            // The checks run in this order for a reason. A string is itself IEnumerable, so it is
            // caught first; otherwise it would print as a list of characters. Strings are quoted
            // so that an empty one shows as "".
            pbPriceItem item = value as pbPriceItem;
            if (value == null || value is string)
            {
                return value == null ? "null" : "\"" + value + "\"";
            }
            if (item != null)
            {
                return item.Volume + "@" + item.Price;
            }
            if (value is IEnumerable)
            {
                return "[" + string.Join(", ", ((IEnumerable)value).Cast<object>().Select(Describe)) + "]";
            }
            // Only types from the pb* namespace are expanded into their properties, each described
            // recursively, e.g. {FillID="F1" ... Lots=2 ...}. Enums, numbers and DateTime values
            // fall through to the invariant-culture conversion below.
            if (value.GetType().Namespace == typeof(pbOrderInfo).Namespace)
            {
                return "{" + string.Join(" ", value.GetType().GetProperties().Select(p => p.Name + "=" + Describe(p.GetValue(value)))) + "}";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The arguments of one command line, read in the call's order.</summary>
    class Arguments
    {
        readonly string[] words;
        /// <summary>
        /// Starts at 1 because words[0] is the command name, not an argument.
        /// </summary>
        int next = 1;

        public Arguments(string[] words)
        {
            this.words = words;
        }

        string Word()
        {
            if (next >= words.Length)
            {
                throw new FormatException("too few arguments for " + words[0]);
            }
            return words[next++];
        }

        /// <summary>'-' stands for the empty string.</summary>
        public string Text()
        {
            string word = Word();
            // Main splits lines on whitespace and drops empty entries, so '-' is the only way to
            // pass an empty argument.
            return word == "-" ? string.Empty : word;
        }

        public int Int()
        {
            int value;
            string word = Word();
            // NumberStyles.Integer allows a sign and surrounding white space, so "-3" is accepted.
            // The range is not checked here; whatever limits apply are left to the API.
            if (!int.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException("not a whole number: " + word);
            }
            return value;
        }

        public bool Bool()
        {
            bool value;
            string word = Word();
            // Accepts true or false in any letter case, for example "True" or "false".
            if (!bool.TryParse(word, out value))
            {
                throw new FormatException("not true or false: " + word);
            }
            return value;
        }

        public T Enum<T>() where T : struct
        {
            return ToEnum<T>(Word());
        }

        static T ToEnum<T>(string word) where T : struct
        {
            // IsDefined with a string matches names exactly and is case sensitive, so a number
            // such as "1" or a name in the wrong case is rejected. The error message lists the
            // valid names.
            if (!System.Enum.IsDefined(typeof(T), word))
            {
                throw new FormatException("not a " + typeof(T).Name + ": " + word + " (one of " + string.Join(", ", System.Enum.GetNames(typeof(T))) + ")");
            }
            return (T)System.Enum.Parse(typeof(T), word);
        }

        /// <summary>Comma-separated; '-' stands for the empty list.</summary>
        public List<string> Texts()
        {
            string word = Word();
            // Empty items are kept, so "a,,b" gives three entries, the middle one empty.
            return word == "-" ? new List<string>() : word.Split(',').ToList();
        }

        public List<T> Enums<T>() where T : struct
        {
            string word = Word();
            // A single bad name rejects the whole command line.
            return word == "-" ? new List<T>() : word.Split(',').Select(ToEnum<T>).ToList();
        }

        /// <summary>The trailing key=value words.</summary>
        public Dictionary<string, string> Options()
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            // This consumes every remaining word, so it must be the last argument read. Words
            // after the last positional argument of a command that takes no options are never read
            // and are silently ignored.
            for (; next < words.Length; next++)
            {
                // The split is limited to two parts, so a value may itself contain '=': "k=a=b"
                // gives key k the value "a=b". A repeated key keeps its last value.
                string[] pair = words[next].Split(new char[] { '=' }, 2);
                if (pair.Length < 2)
                {
                    throw new FormatException("not key=value: " + words[next]);
                }
                options[pair[0]] = pair[1];
            }
            return options;
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            int seed;
            // args[0] and args[1] go straight into the Tradexapi constructor. Only the second one
            // is checked, and it must be a whole number.
            if (args.Length != 2 || !int.TryParse(args[1], out seed))
            {
                Console.Error.WriteLine("usage: Example <order ID prefix> <order ID seed>");
                return 2;
            }
            ITradeAPI api = new Tradexapi(new PrintingListener(), args[0], seed);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // A null separator array splits on any white space.
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                try
                {
                    Call(api, words);
                }
                catch (FormatException ex)
                {
                    Console.WriteLine("cannot read \"" + line + "\": " + ex.Message);
                }
            }
            return 0;
        }

        static void Call(ITradeAPI api, string[] words)
        {
            // C# evaluates call arguments left to right, so the a.Text(), a.Int() and similar
            // reads below take words in the order of the parameters. Reordering them would shift
            // every argument.
            Arguments a = new Arguments(words);
            // Stays null for the void calls, so only status-returning commands print a result
            // line.
            ReturnedStatus status = null;
            string clientOrderID = null;
            switch (words[0])
            {
                case "ConnectTrade": api.ConnectTrade(a.Text(), a.Int()); break;
                case "ConnectMarket": api.ConnectMarket(a.Text(), a.Int()); break;
                case "DisconnectTrade": api.DisconnectTrade(); break;
                case "DisconnectMarket": api.DisconnectMarket(); break;
                case "SubscribePrice": status = api.SubscribePrice(a.Text(), a.Text(), a.Text(), a.Bool()); break;
                case "UnsubscribePrice": status = api.UnsubscribePrice(a.Text(), a.Text(), a.Text(), a.Bool()); break;
                case "AddOrder":
                    // Eleven positional words follow the command: account, exchange, contract,
                    // contract date, order type, side, lots, two prices, open/close and hedge
                    // flag. Any key=value words after them become the options.
                    status = api.AddOrder(a.Text(), a.Text(), a.Text(), a.Text(), a.Enum<OrderTypes>(), a.Enum<OrderSides>(), a.Int(), a.Text(), a.Text(),
                        a.Enum<OrderOpenOrClose>(), a.Enum<PositionType>(), a.Options(), out clientOrderID);
                    break;
                case "AddOrders":
                    // AddOrders reads the account, open/close and hedge-flag words as
                    // comma-separated lists, where '-' stands for an empty list.
                    status = api.AddOrder(a.Texts(), a.Text(), a.Text(), a.Text(), a.Enum<OrderTypes>(), a.Enum<OrderSides>(), a.Int(), a.Text(), a.Text(),
                        a.Enums<OrderOpenOrClose>(), a.Enums<PositionType>(), a.Options(), out clientOrderID);
                    break;
                case "AmendOrder": status = api.AmendOrder(a.Text(), a.Text(), a.Enum<OrderTypes>(), a.Int(), a.Text(), a.Text()); break;
                case "CancelOrder": status = api.CancelOrder(a.Text()); break;
                // Wait N pauses input for N seconds, for example Wait 2 sleeps 2000 ms, which lets
                // listener events print before the next command is read.
                case "Wait": Thread.Sleep(a.Int() * 1000); break;
                default: throw new FormatException("unknown command " + words[0]);
            }
            if (status != null)
            {
                // StartsWith matches both AddOrder and AddOrders, so both commands print the
                // returned clientOrderID.
                Console.WriteLine("{0}: IsSuccess={1} Error={2} Message={3}{4}", words[0], status.IsSuccess, status.Error, status.Message,
                    words[0].StartsWith("AddOrder") ? " clientOrderID=" + clientOrderID : string.Empty);
            }
        }
    }
}
