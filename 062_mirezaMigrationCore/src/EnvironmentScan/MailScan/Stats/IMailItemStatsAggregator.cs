/*
 * Declares an aggregator that takes a user's found items, and is also an IUserErrorTracker so scan
 * errors go to it too.
 */
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models;

namespace mireza.Migration.Core.EnvironmentScan.MailScan.Stats
{
   public interface IMailItemStatsAggregator<in TItemType, out TStatsType, TUserStatsType> : IUserErrorTracker
   {
      void Append(ItemToScan user, IEnumerable<TItemType> items);
   }
}
