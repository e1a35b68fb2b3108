using System.Collections.Generic;
using Tradex.API.ProtoBufNet;

namespace TradingPlatformCommons
{
    /// <summary>
    /// The host's side of ITradeAPI: the events that the API raises, each with the API that
    /// raised it.
    /// </summary>
    public interface ITradeAPIListener
    {
        void OnHostConnected(ITradeAPI api);
        void OnHostDisconnected(ITradeAPI api);
        void OnPriceConnected(ITradeAPI api);
        void OnPriceDisconnected(ITradeAPI api);
        void OnReady(ITradeAPI api);
        void OnOrderUpdated(ITradeAPI api, pbOrderInfo orderInfo);
        void OnFillReceived(ITradeAPI api, pbFillInfo fillInfo);
        void OnTraderAccountsAdded(ITradeAPI api, List<pbAccountInfo> accounts);
        void OnPositionsUpdated(ITradeAPI api, List<pbPositionInfo> positions);
        void OnSyradexBookStrategyCollectionUpdated(ITradeAPI api, List<pbSyradexStrategyBook> strategyBooks);
        void OnPriceUpdated(ITradeAPI api, pbPriceInfo priceInfo);
    }
}
