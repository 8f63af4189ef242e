/*
 * Exposes the application's settings from the "applicationConfiguration" config section as typed
 * properties. They are read once into a single static instance, which GetConfiguration hands out.
 * The static constructor loads the section when the type is first used, so every caller shares
 * that one object and sees the values as they were at that moment. Numeric getters parse the
 * stored value and fall back to their default when parsing fails; MaxCountOfTimeoutCalls also
 * falls back when the value is out of range. String getters return the stored attribute text, and
 * ThemeSite returns the enum value the configuration system converted.
 */
using System;
using System.Data.Common;
using System.Configuration;

namespace PoweredBy.Web.Common
{
	/// <summary>
	/// Definition of the <see cref="ApplicationConfiguration"/> config section.
	/// </summary>
	public class ApplicationConfiguration : System.Configuration.ConfigurationSection
	{
		private static readonly ApplicationConfiguration configuration;

		static ApplicationConfiguration()
		{
			// A config file without the section (the portal's Web.config names none) gives the
			// section's defaults, which ServiceCaller reads on every call to the service.
			configuration = ConfigurationManager.GetSection("applicationConfiguration") as ApplicationConfiguration ?? new ApplicationConfiguration();
		}

		/// <summary>
		/// The configuration system needs a public parameterless constructor to create the section
		/// from the config file. The static constructor also uses it for the defaults-only
		/// instance.
		/// </summary>
		public ApplicationConfiguration()
		{
		}

		/// <summary>
		/// Default is 2 * 6 * 10000 = 120000. The getter returns the same figure when the stored
		/// value does not parse as an int.
		/// </summary>
		[ConfigurationProperty("ServiceTimeout", DefaultValue = (int)(2 * 6 * 10000))]
		public int ServiceTimeout
		{
			get
			{
				int value;
				if (!Int32.TryParse(this["ServiceTimeout"].ToString(), out value))
				{
					value = 2*6 * 10000;
				}

				return value;
			}
			set
			{
				this["ServiceTimeout"] = value;
			}
		}

		[ConfigurationProperty("MaxCountOfTimeoutCalls", DefaultValue = (int)(5))]
		public int MaxCountOfTimeoutCalls
		{
			get
			{
				int value;
				if (!Int32.TryParse(this["MaxCountOfTimeoutCalls"].ToString(), out value))
				{
					value = 5;
				}

				// Values outside 0 to 100 are replaced by the default: 150 or -1 give 5, while 0
				// and 100 are kept as they are.
				if(value < 0 || value > 100)
				{
					value = 5;
				}
				return value;
			}
			set
			{
				this["MaxCountOfTimeoutCalls"] = value;
			}
		}

		/// <summary>
		/// Default is 30 * 10000 = 300000, which is also returned when the stored value does not
		/// parse.
		/// </summary>
		[ConfigurationProperty("IgnoreFailedServiceTimeout", DefaultValue = (int)(30 * 10000))]
		public int IgnoreFailedServiceTimeout
		{
			get
			{
				int value;
				if (!Int32.TryParse(this["IgnoreFailedServiceTimeout"].ToString(), out value))
				{
					value = 30 * 10000;
				}

				return value;
			}
			set
			{
				this["IgnoreFailedServiceTimeout"] = value;
			}
		}

		/// <summary>
		/// Default is 10 seconds, which is also returned when the stored value does not parse.
		/// </summary>
		[ConfigurationProperty("ProgressPageAutoRefreshPeriodSeconds", DefaultValue = 10)]
		public int ProgressPageAutoRefreshPeriodSeconds
		{
			get
			{
				int value;
				if (!Int32.TryParse(this["ProgressPageAutoRefreshPeriodSeconds"].ToString(), out value))
				{
					value = 10;
				}

				return value;
			}
			set
			{
				this["ProgressPageAutoRefreshPeriodSeconds"] = value;
			}
		}

		#region PortalStatistic Url settings

		[ConfigurationProperty("PortalStatisticInfoUrl")]
		public string PortalStatisticInfoUrl
		{
			get
			{
				return this["PortalStatisticInfoUrl"].ToString();
			}
			set
			{
				this["PortalStatisticInfoUrl"] = value;
			}
		}

		#endregion

		#region API Credentials

		[ConfigurationProperty("MicrosoftClientId")]
		public string MicrosoftClientId
		{
			get
			{
				return this["MicrosoftClientId"].ToString();
			}
			set
			{
				this["MicrosoftClientId"] = value;
			}
		}

		[ConfigurationProperty("MicrosoftClientSecret")]
		public string MicrosoftClientSecret
		{
			get
			{
				return this["MicrosoftClientSecret"].ToString();
			}
			set
			{
				this["MicrosoftClientSecret"] = value;
			}
		}

		[ConfigurationProperty("GoogleClientId")]
		public string GoogleClientId
		{
			get
			{
				return this["GoogleClientId"].ToString();
			}
			set
			{
				this["GoogleClientId"] = value;
			}
		}

		[ConfigurationProperty("GoogleClientSecret")]
		public string GoogleClientSecret
		{
			get
			{
				return this["GoogleClientSecret"].ToString();
			}
			set
			{
				this["GoogleClientSecret"] = value;
			}
		}

		#endregion

		#region Global Config Properties

		[ConfigurationProperty("Office365UpdateForOffice2010Url")]
		public string Office365UpdateForOffice2010Url
		{
			get
			{
				return this["Office365UpdateForOffice2010Url"].ToString();
			}
			set
			{
				this["Office365UpdateForOffice2010Url"] = value;
			}
		}

		/// <summary>
		/// The portal's look (logo, colours); Microsoft when the attribute is not set.
		/// </summary>
		[ConfigurationProperty("ThemeSite", DefaultValue = Theme.Microsoft)]
		public Theme ThemeSite
		{
			get
			{
				return (Theme)this["ThemeSite"];
			}
			set
			{
				this["ThemeSite"] = value;
			}
		}

		#endregion

		/// <summary>
		/// Static method returning cached configuration instance.
		/// </summary>
		/// <returns>Reference to the cached configuration.</returns>
		public static ApplicationConfiguration GetConfiguration()
		{
			// Returns the instance built by the static constructor. It is never null, because that
			// constructor substitutes a new section when none is configured.
			return configuration;
		}
	}
}
