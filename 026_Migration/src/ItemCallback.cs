using mireza.Migration.Core;
using mireza.Migration.ExchangeWS;
using Independentsoft.Exchange;

/// <summary>
/// Callback invoked for an Exchange item within a folder
/// </summary>
internal delegate void ItemCallback(Item item, UserStatistics statistics, ExchangeFolder folder);
