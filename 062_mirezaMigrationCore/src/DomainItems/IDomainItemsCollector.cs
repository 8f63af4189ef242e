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

   /// <summary>
   /// Destination is pinned to 10 rather than 1, so any stored or compared numbers must keep that
   /// value.
   /// </summary>
   public enum PlatformType
   {
      Source,
      Destination = 10
   }
}
