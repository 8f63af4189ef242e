/*
 * Keeps secondary service setting defaults in memory, keyed by secondary id with case-insensitive
 * matching. Null or empty ids read as null and are never stored.
 */
using MelveVia.Grpc.Common.Models;

using System;
using System.Collections.Concurrent;

namespace PoweredBy.MasterService.ServiceSettings
{
	public class ServiceSettingsDefaultsCache : IServiceSettingsDefaultsCache
	{
		private readonly ConcurrentDictionary<string, SecondaryServiceSettingsDefaults> secondaryCache =
			new ConcurrentDictionary<string, SecondaryServiceSettingsDefaults>(StringComparer.OrdinalIgnoreCase);

		public ServiceSettingsDefaultsCache()
		{
		}

		public SecondaryServiceSettingsDefaults GetSecondary(string secondaryId)
		{
			if (string.IsNullOrEmpty(secondaryId))
			{
				return null;
			}

			return secondaryCache.TryGetValue(secondaryId, out var settings) ? settings : null;
		}

		public void UpsertSecondary(string secondaryId, SecondaryServiceSettingsDefaults defaults)
		{
			// A null value is ignored, so an existing entry cannot be cleared here. Otherwise the
			// call replaces any earlier value for the id.
			if (defaults == null || string.IsNullOrEmpty(secondaryId))
			{
				return;
			}

			secondaryCache[secondaryId] = defaults;
		}
	}
}
