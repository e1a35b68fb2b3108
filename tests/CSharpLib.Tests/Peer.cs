/*
 * Stands in for the gateway in the tests. Peer listens on a loopback port, accepts the API's
 * connection, and reads and writes length-prefixed frames, while Recorder collects listener
 * callbacks in a thread-safe queue. A test first calls Trade or Market, or
 * ConnectTrade/ConnectMarket followed by Accept. It then alternates Write with Recorder.Next and
 * ReadFrame or ReadCommand. Every wait, for a connection, for bytes or for an event, is bounded by
 * Wait, so a missing step fails the test instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CSharpLib;
using Tradex.API.ProtoBufNet;
using TradingPlatformCommons;
using Xunit;

// The checker threads sleep between passes, so most tests wait; let them wait side by side.
[assembly: CollectionBehavior(MaxParallelThreads = 8)]

namespace CSharpLib.Tests
{
    /// <summary>
    /// The gateway's side of one test: a listener on 127.0.0.1 that reads and writes frames.
    /// </summary>
    sealed class Peer : IDisposable
    {
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);
        /// <summary>
        /// Port 0 lets the operating system pick a free port, which Port reads back, so tests
        /// running in parallel do not clash.
        /// </summary>
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        TcpClient client;
        NetworkStream stream;

        public Peer()
        {
            listener.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        /// <summary>A Tradexapi with prefix "P" and seed 7, as a host creates it, connected by ConnectTrade to this peer.</summary>
        public ITradeAPI Trade(Recorder recorder)
        {
            ITradeAPI api = new Tradexapi(recorder, "P", 7);
            api.ConnectTrade("127.0.0.1", Port);
            Accept();
            recorder.Next("OnHostConnected");
            return api;
        }

        public ITradeAPI Market(Recorder recorder)
        {
            ITradeAPI api = new Tradexapi(recorder, "P", 7);
            api.ConnectMarket("127.0.0.1", Port);
            Accept();
            recorder.Next("OnPriceConnected");
            return api;
        }

        public void Accept()
        {
            // Takes exactly one incoming connection; each reconnect in a test needs its own
            // Accept, which replaces client and stream.
            var accepting = listener.AcceptTcpClientAsync();
            Assert.True(accepting.Wait(Wait), "no connection");
            client = accepting.Result;
            stream = client.GetStream();
            // Without this, a missing frame would block Read forever; with it, Read throws once
            // Wait has passed.
            stream.ReadTimeout = (int)Wait.TotalMilliseconds;
        }

        /// <summary>The raw frame, header included; null when the connection has ended.</summary>
        public string ReadFrame()
        {
            // The header is '#', ten digits of body length, then '#': for #0000000010# the body is
            // 10 bytes.
            byte[] header = ReadBytes(12);
            if (header == null)
            {
                return null;
            }
            int length = int.Parse(Encoding.ASCII.GetString(header, 1, 10));
            // The header is read as ASCII but the body as UTF-8, matching Frame, which counts
            // UTF-8 bytes.
            return Encoding.ASCII.GetString(header) + Encoding.UTF8.GetString(ReadBytes(length));
        }

        /// <summary>The payload of the next frame other than KeepAlive, without its '\n'.</summary>
        public string ReadCommand()
        {
            string frame;
            // KeepAlive frames that the API sends on its own are skipped, so tests see only
            // commands.
            while ((frame = ReadFrame()) == "#0000000010#KeepAlive\n")
            {
            }
            // Drops the 12 header characters from the front and the '\n' from the end.
            return frame.Substring(12, frame.Length - 13);
        }

        byte[] ReadBytes(int count)
        {
            byte[] bytes = new byte[count];
            for (int read = 0; read < count; )
            {
                // Read may return fewer bytes than asked for, so the loop goes on until count is
                // reached; a return of 0 means the other side closed.
                int n = stream.Read(bytes, read, count - read);
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return bytes;
        }

        public void Write(string payload)
        {
            WriteRaw(Frame(payload));
        }

        public void WriteRaw(byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        public static byte[] Frame(string payload)
        {
            // The length counts the UTF-8 bytes of the payload plus '\n', not its characters.
            byte[] body = Encoding.UTF8.GetBytes(payload + "\n");
            return Encoding.UTF8.GetBytes("#" + body.Length.ToString("D10") + "#" + payload + "\n");
        }

        public void Dispose()
        {
            // client is null if Accept was never reached.
            client?.Close();
            listener.Stop();
        }
    }

    /// <summary>Records the listener's events in the order they are raised.</summary>
    sealed class Recorder : ITradeAPIListener
    {
        /// <summary>
        /// Callbacks arrive on the API's own threads; the blocking collection lets the test thread
        /// wait for them in order.
        /// </summary>
        readonly BlockingCollection<KeyValuePair<string, object>> events = new BlockingCollection<KeyValuePair<string, object>>();

        /// <summary>Waits for the next event and checks its name; returns what it carried.</summary>
        public T Next<T>(string name)
        {
            KeyValuePair<string, object> next;
            Assert.True(events.TryTake(out next, Peer.Wait), "no " + name);
            Assert.Equal(name, next.Key);
            // The cast must match what the callback carried, for example List<pbPositionInfo> for
            // OnPositionsUpdated.
            return (T)next.Value;
        }

        public void Next(string name)
        {
            Next<object>(name);
        }

        /// <summary>
        /// This is a snapshot, so an event raised just after the check is not seen.
        /// </summary>
        public bool IsEmpty { get { return events.Count == 0; } }

        void Add(string name, object value = null)
        {
            events.Add(new KeyValuePair<string, object>(name, value));
        }

        public void OnHostConnected(ITradeAPI api) { Add("OnHostConnected"); }
        public void OnHostDisconnected(ITradeAPI api) { Add("OnHostDisconnected"); }
        public void OnPriceConnected(ITradeAPI api) { Add("OnPriceConnected"); }
        public void OnPriceDisconnected(ITradeAPI api) { Add("OnPriceDisconnected"); }
        public void OnReady(ITradeAPI api) { Add("OnReady"); }
        public void OnOrderUpdated(ITradeAPI api, pbOrderInfo orderInfo) { Add("OnOrderUpdated", orderInfo); }
        public void OnFillReceived(ITradeAPI api, pbFillInfo fillInfo) { Add("OnFillReceived", fillInfo); }
        public void OnTraderAccountsAdded(ITradeAPI api, List<pbAccountInfo> accounts) { Add("OnTraderAccountsAdded", accounts); }
        public void OnPositionsUpdated(ITradeAPI api, List<pbPositionInfo> positions) { Add("OnPositionsUpdated", positions); }
        public void OnSyradexBookStrategyCollectionUpdated(ITradeAPI api, List<pbSyradexStrategyBook> strategyBooks) { Add("OnSyradexBookStrategyCollectionUpdated", strategyBooks); }
        public void OnPriceUpdated(ITradeAPI api, pbPriceInfo priceInfo) { Add("OnPriceUpdated", priceInfo); }
    }
}
