/*
 * Declares a collector that returns a domain's items, raises an event as items arrive, and formats
 * results.
 */
using System;
using mireza.Common.MigrationReadiness;

namespace mireza.Migration.Core.DomainItems
{
   public interface IDomainItemsCollector
   {
      DomainItemsResult GetDomainItems();
      event EventHandler<ItemsObtainedEventArgs> ItemsObtained;

      Func<DomainItemsResult, string> FormatResultMessageFunc { get; }
   }

}
