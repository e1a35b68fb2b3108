/*
 * A strategy book with its strategy ID, sent in lists to OnSyradexBookStrategyCollectionUpdated.
 */
namespace Tradex.API.ProtoBufNet
{
    public class pbSyradexStrategyBook
    {
        public string StrategyBook { get; set; }
        public string StrategyID { get; set; }
    }
}
