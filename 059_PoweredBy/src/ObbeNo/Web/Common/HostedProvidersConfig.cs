/*
 * Defines the "HostedProviders" config section, a collection of HostedProvider elements. Each
 * provider has a required name and, directly inside it, a keyed collection of HostedPlatform
 * elements. Each platform gives a platform name, optional EWS and autodiscovery URLs and a
 * required Exchange version text. HostedProvidersConfig.GetConfig reads the section and returns an
 * empty section when the config file has none, so callers can iterate without a null check. Both
 * collections key their items by name, which makes names unique within a collection.
 */
using System;
using System.Configuration;

namespace PoweredBy.Web.Common
{
	public class HostedPlatform : ConfigurationElement
	{
		public HostedPlatform() : base()
		{
		}

		[ConfigurationProperty("platformname", IsRequired = true)]
		public string PlatformName
		{
			get
			{
				return (string)base["platformname"];
			}
			set { base["platformname"] = value; }
		}

		[ConfigurationProperty("ewsurl", IsRequired = false)]
		public string EWSUrl
		{
			get
			{
				return (string)base["ewsurl"];
			}
			set { base["ewsurl"] = value; }
		}

		[ConfigurationProperty("autodiscoveryurl", IsRequired = false)]
		public string AutodiscoveryUrl
		{
			get
			{
				return (string)base["autodiscoveryurl"];
			}
			set { base["autodiscoveryurl"] = value; }
		}

		/// <summary>
		/// Kept as text; HostedExchangeProvidersHelper parses it into ExchangeVersion.
		/// </summary>
		[ConfigurationProperty("version", IsRequired = true)]
		public string ExchangeVersion
		{
			get
			{
				return (string)base["version"];
			}
			set { base["version"] = value; }
		}
	}

	public class HostedPlatforms : ConfigurationElementCollection
	{
		public HostedPlatforms()
			: base()
		{
			HostedPlatform platform = (HostedPlatform)CreateNewElement();

			if (platform.PlatformName != String.Empty)
			{
				Add(platform);
			}
		}

		/// <summary>
		/// BasicMap lists the items as plain child elements named by ElementName, without add,
		/// remove or clear directives.
		/// </summary>
		public override ConfigurationElementCollectionType CollectionType
		{
			get
			{
				return ConfigurationElementCollectionType.BasicMap;
			}
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new HostedPlatform();
		}

		/// <summary>
		/// Platforms are keyed by name, so the string indexer and Remove(string) look them up by
		/// PlatformName.
		/// </summary>
		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((HostedPlatform)element).PlatformName;
		}

		public HostedPlatform this[int index]
		{
			get
			{
				return (HostedPlatform)BaseGet(index);
			}
			// Replaces the item at the index: the old one is removed first, then the new one is
			// inserted at the same position.
			set
			{
				if (BaseGet(index) != null)
				{
					BaseRemoveAt(index);
				}
				BaseAdd(index, value);
			}
		}

		new public HostedPlatform this[string name]
		{
			get
			{
				return (HostedPlatform)BaseGet(name);
			}
		}

		public int IndexOf(HostedPlatform details)
		{
			return BaseIndexOf(details);
		}

		public void Add(HostedPlatform details)
		{
			BaseAdd(details);
		}

		/// <summary>
		/// Adds a <see cref="HostedPlatform"/> into this <see cref="HostedPlatforms"/>.
		/// </summary>
		/// <param name="element">The element to add.</param>
		protected override void BaseAdd(ConfigurationElement element)
		{
			// Passing false means that adding an item whose name is already present does not
			// throw.
			base.BaseAdd(element, false);
		}

		public void Remove(HostedPlatform details)
		{
			// Does nothing when the element is not in the collection; otherwise the element is
			// removed by its name.
			if (BaseIndexOf(details) >= 0)
			{
				BaseRemove(details.PlatformName);
			}
		}

		/// <summary>
		/// Remove a <see cref="HostedPlatform"/> from this <see cref="HostedPlatforms"/> by index.
		/// </summary>
		/// <param name="index">The current index of the <see cref="HostedPlatform"/>.</param>
		public void RemoveAt(int index)
		{
			BaseRemoveAt(index);
		}

		/// <summary>
		/// Remove a <see cref="HostedPlatform"/> from this <see cref="HostedPlatforms"/> by name.
		/// </summary>
		/// <param name="name">The name of the element.</param>
		public void Remove(string name)
		{
			BaseRemove(name);
		}

		/// <summary>
		/// Remove all <see cref="HostedPlatform"/>  from the current <see cref="HostedPlatforms"/>.
		/// </summary>
		public void Clear()
		{
			BaseClear();
		}

		protected override string ElementName
		{
			get
			{
				return "HostedPlatform";
			}
		}
	}

	public class HostedProvider : ConfigurationElement
	{
		public HostedProvider()
		{
		}

		[ConfigurationProperty("name", IsRequired = true)]
		public string Name
		{
			get
			{
				return (string)base["name"];
			}
			set { base["name"] = value; }
		}

		/// <summary>
		/// As the default collection, the HostedPlatform elements sit directly inside the
		/// HostedProvider element.
		/// </summary>
		[ConfigurationProperty("HostedPlatforms", IsDefaultCollection = true)]
		public HostedPlatforms HostedPlatforms
		{
			get { return (HostedPlatforms)base["HostedPlatforms"]; }
		}
	}

	public class HostedProviders : ConfigurationElementCollection
	{
		public HostedProviders()
		{
		}

		new public HostedProvider this[int index]
		{
			get
			{
				return BaseGet(index) as HostedProvider;
			}
			set
			{
				if (BaseGet(index) != null)
				{
					BaseRemoveAt(index);
				}
				BaseAdd(index, value);
			}
		}

		new public HostedProvider this[string responseString]
		{
			get { return (HostedProvider)BaseGet(responseString); }
			// An existing item with that key is removed first, and the new one is then added at
			// the end, so its position can change.
			set
			{
				if (BaseGet(responseString) != null)
				{
					BaseRemoveAt(BaseIndexOf(BaseGet(responseString)));
				}
				BaseAdd(value);
			}
		}

		protected override System.Configuration.ConfigurationElement CreateNewElement()
		{
			return new HostedProvider();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((HostedProvider)element).Name;
		}
	}

	public class HostedProvidersConfig : ConfigurationSection
	{
		public HostedProvidersConfig()
		{
		}

		public static HostedProvidersConfig GetConfig()
		{
			// A missing section gives a new, empty section instead of null.
			return (HostedProvidersConfig)System.Configuration.ConfigurationManager.GetSection("HostedProviders") ?? new HostedProvidersConfig();
		}

		[ConfigurationProperty("HostedProviders")]
		[ConfigurationCollection(typeof(HostedProviders), AddItemName = "HostedProvider")]
		public HostedProviders HostedProviders
		{
			get
			{
				return base["HostedProviders"] as HostedProviders;
			}
		}
	}

}
