/*
 * Flattens the HostedProviders config section into domain HostedExchangeProvider objects. It
 * copies each provider's name and turns each of its platforms into a HostedExchangePlatform.
 */
using System;
using System.Collections.Generic;
using PoweredBy.Domain.Common;
using mireza.Common;

namespace PoweredBy.Web.Common
{
	public class HostedExchangeProvidersHelper
	{
		public HostedExchangeProvidersHelper()
		{
		}

		public static List<PoweredBy.Domain.Common.HostedExchangeProvider> GetHostedExchangeProviders()
		{
			int currentId = 0;
			var providers = new List<PoweredBy.Domain.Common.HostedExchangeProvider>();

			foreach (var hostedProvider in HostedProvidersConfig.GetConfig().HostedProviders)
			{
				var p = new PoweredBy.Domain.Common.HostedExchangeProvider();
				p.Name = (hostedProvider as HostedProvider).Name;
				p.Platforms = new List<PoweredBy.Domain.Common.HostedExchangePlatform>();

				foreach (var hostedPlatform in (hostedProvider as HostedProvider).HostedPlatforms)
				{
					var ep = new PoweredBy.Domain.Common.HostedExchangePlatform();
					// Ids run across all providers, not per provider. If the first provider has
					// two platforms they get 0 and 1, and the next provider's first platform gets
					// 2. Ids depend on config order and are recomputed on every call.
					ep.Id = currentId++;
					ep.Name = (hostedPlatform as HostedPlatform).PlatformName;
					ep.EWSUrl = (hostedPlatform as HostedPlatform).EWSUrl;
					ep.AutoDiscoveryUrl = (hostedPlatform as HostedPlatform).AutodiscoveryUrl;
					// The version text is matched case-insensitively to ExchangeVersion; a name
					// not in the enum makes Enum.Parse throw.
					ep.ExchangeVersion = (mireza.Common.ExchangeVersion)Enum.Parse(typeof(mireza.Common.ExchangeVersion), (hostedPlatform as HostedPlatform).ExchangeVersion, true);

					p.Platforms.Add(ep);
				}

				providers.Add(p);
			}

			return providers;
		}

	}
}
