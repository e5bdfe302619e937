/*
 * Holds constant string keys for settlement custom properties; each key is a dotted prefix
 * followed by a field name.
 */
namespace Galsarix.Ics.FileFormats.NetsTeller
{
    public class NetsTellerSettlementCustomProperty
    {
        public const string AcquirerId = "NetsTeller.AcquirerId";
        public const string SettlementCardAcceptorNum = "NetsTeller.SettlementCardAcceptorNum";
        public const string CardScheme = "NetsTeller.CardScheme";
        public const string BatchNumber = "Netsteller.BatchNumber";
    }
}
