/*
 * Enumerates chart periods, from five- and seven-day and trading-day groupings to weekly, monthly,
 * quarterly and yearly.
 */
namespace Sydarex.Models
{
    internal enum ChartType
    {
        FiveDay,
        FiveTradingDay,
        Monthly,
        Quarterly,
        SevenDay,
        SixTradingDay,
        Weekly,
        Yearly,
    }
}
