/*
 * Money figures for one trader account, which reach the listener in lists through
 * OnTraderAccountsAdded.
 */
namespace Tradex.API.ProtoBufNet
{
    public class pbAccountInfo
    {
        public string TraderAccount { get; set; }
        public double Balance { get; set; }
        public double UsedMargin { get; set; }
        public double Cash { get; set; }
        public double UnPL { get; set; }
        public double ClosedPL { get; set; }
    }
}
