/*
 * Declares the calls a host makes on a trading API: opening and closing the trade and market
 * connections, logging in, subscribing to prices, and adding, amending and cancelling orders. Most
 * calls return a ReturnedStatus at once. Their outcomes, such as order updates and fills, arrive
 * later as ITradeAPIListener callbacks. Amend and cancel each come in two forms: one keyed by the
 * client order ID alone, the other by an order ID plus an options dictionary.
 */
using System.Collections.Generic;
using TradingPlatformCommons.Data;

namespace TradingPlatformCommons
{
    /// <summary>
    /// The trading API that the host platform loads and calls. Events come back through the
    /// ITradeAPIListener that the host hands to the implementation.
    /// </summary>
    public interface ITradeAPI
    {
        string APIID { get; set; }

        void ConnectTrade(string ipAddress, int port);
        void ConnectMarket(string ipAddress, int port);
        void DisconnectTrade();
        void DisconnectMarket();

        ReturnedStatus SubscribePrice(string exchangeName, string contractName, string contractDate, bool DOM);
        ReturnedStatus UnsubscribePrice(string exchangeName, string contractName, string contractDate, bool DOM);

        /// <summary>
        /// The new order's client order ID comes back through the out parameter, and that is the
        /// key the first AmendOrder and CancelOrder forms take.
        /// </summary>
        ReturnedStatus AddOrder(string traderAccount, string exchangeName, string contractName, string contractDate, OrderTypes orderType, OrderSides buyOrSell,
            int lots, string price1, string price2, OrderOpenOrClose OC, PositionType hedgeFlag, Dictionary<string, string> options, out string clientOrderID);
        /// <summary>
        /// Takes lists where the single form takes one account, one open/close flag and one hedge
        /// flag, yet still yields one client order ID.
        /// </summary>
        ReturnedStatus AddOrder(List<string> traderAccounts, string exchangeName, string contractName, string contractDate, OrderTypes orderType, OrderSides buyOrSell,
            int lots, string price1, string price2, List<OrderOpenOrClose> OCs, List<PositionType> hedgeFlags, Dictionary<string, string> options, out string clientOrderID);
        ReturnedStatus AmendOrder(string clientOrderID, string traderAccount, OrderTypes orderType, int lots, string price1, string price2);
        ReturnedStatus AmendOrder(string orderID, string traderAccount, string exchangeName, string contractName, string contractDate, OrderTypes orderType, int lots, string price1, string price2, Dictionary<string, string> options);
        ReturnedStatus CancelOrder(string clientOrderID);
        ReturnedStatus CancelOrder(string orderID, Dictionary<string, string> options);

        ReturnedStatus Connect(string hostAddress, string hostPort, string priceAddress, string pricePort);
        ReturnedStatus Login(string userID, string password, string newPassword, int timeout);
        void OTPResponse(string otp);
        void Logout();
        bool CanAmend(string exchangeName);
        void ResolveSymbol(string exchangeName, string contractName, string contractDate);
        void FlushLog();
    }
}
