using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using AutoMapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.Platforms;
using PoweredBy.Web.RFC7807;

namespace PoweredBy.Web.ZenroVoApi
{
	/// <summary>
	/// The rest of SettingsResolver: which settings models a platform has, reading them out of a
	/// Configuration (ExtractSettings) and writing request JSON into it (MapSource, MapDestination,
	/// MapGeneral through DeserializeSettings). A platform's models are the ones its settings page
	/// in the portal edits: the four type arguments of its StandardConfigController (view model,
	/// domain model, advanced view model, advanced domain model), found by the controller's name.
	/// </summary>
	public partial class SettingsResolver
	{
		private static readonly Dictionary<SourcePlatform, string> SourceSettingsControllers = new Dictionary<SourcePlatform, string>
		{
			{ SourcePlatform.GroupWise, "GroupWiseSettingsController" },
			{ SourcePlatform.Lotus, "LotusNotesExportController" },
			{ SourcePlatform.Exchange, "ExchangeExportNewController" },
			{ SourcePlatform.ExchangeNew, "ExchangeExportNewController" },
			{ SourcePlatform.Office, "OfficeExportController" },
			{ SourcePlatform.Office365OnlineArchive, "OfficeExportController" },
			{ SourcePlatform.GoogleApps, "GoogleAppsExportController" },
			{ SourcePlatform.Zimbra, "ZimbraExportController" },
			{ SourcePlatform.Imap, "ImapExportController" },
			{ SourcePlatform.FileSystem, "FileSystemExportController" },
			{ SourcePlatform.Dropbox, "DropBoxExportController" },
			{ SourcePlatform.Box, "BoxExportController" },
			{ SourcePlatform.Pst, "PstArchiveExportController" },
			{ SourcePlatform.MailArchive, "MailArchiveExportController" },
			{ SourcePlatform.SharePoint, "SharePointExportController" },
			{ SourcePlatform.HostedExchange, "HostedExchangeExportController" },
			{ SourcePlatform.GoogleVault, "GoogleVaultExportController" },
			{ SourcePlatform.AzureStorage, "AzureStorageExportController" },
			{ SourcePlatform.GoogleCloudStorage, "GoogleCloudStorageExportController" },
			{ SourcePlatform.AmazonStorage, "AmazonStorageExportController" },
			{ SourcePlatform.GoogleTakeout, "GoogleTakeoutExportController" },
		};

		private static readonly Dictionary<DestinationPlatform, string> DestinationSettingsControllers = new Dictionary<DestinationPlatform, string>
		{
			{ DestinationPlatform.GoogleApps, "GoogleAppsImportController" },
			{ DestinationPlatform.GoogleVault, "GoogleVaultImportController" },
			{ DestinationPlatform.Office, "OfficeImportController" },
			{ DestinationPlatform.Office365OnlineArchive, "OfficeImportController" },
			{ DestinationPlatform.Exchange, "ExchangeImportController" },
			{ DestinationPlatform.AzureStorage, "AzureStorageImportController" },
			{ DestinationPlatform.GoogleCloudStorage, "GoogleCloudStorageImportController" },
			{ DestinationPlatform.AmazonStorage, "AmazonStorageImportController" },
		};

		private const string GeneralSettingsController = "GeneralMigrationController";

		/// <summary>
		/// The four settings types of the named settings controller, or null when the portal has no
		/// such controller (then the platform has no settings here).
		/// </summary>
		private static Type[] SettingsTypesOf(string controllerName)
		{
			if (controllerName == null)
			{
				return null;
			}

			var controller = typeof(SettingsResolver).Assembly.GetType("PoweredBy.Web.Controllers." + controllerName, false);
			for (var type = controller; type != null; type = type.BaseType)
			{
				if (type.IsGenericType && type.GetGenericTypeDefinition().Name.StartsWith("StandardConfigController`"))
				{
					// StandardConfigController<TViewModel, TDomain, TAdvancedViewModel, TAdvancedDomain>
					var a = type.GetGenericArguments();
					return new[] { a[0], a[2], a[1], a[3] };
				}
			}

			return null;
		}

		private static Type[] SettingsTypesOf(SettingsType settingsType, mireza.Migration.Core.Configuration configuration)
		{
			try
			{
				switch (settingsType)
				{
					case SettingsType.Source:
						SourceSettingsControllers.TryGetValue(PlatformsConverter.MapSourcePlatformByMigrationPlatformExport(configuration.MigrationPlatform), out var source);
						return SettingsTypesOf(source);
					case SettingsType.Destination:
						DestinationSettingsControllers.TryGetValue(PlatformsConverter.MapDestinationPlatformByMigrationPlatformImport(configuration.MigrationPlatformImport), out var destination);
						return SettingsTypesOf(destination);
					default:
						return SettingsTypesOf(GeneralSettingsController);
				}
			}
			catch (NotSupportedException ex)
			{
				// A platform the converter does not know has no settings models.
				Log.Warn(ex, "No settings models for {0} platform", settingsType);
				return null;
			}
		}

		/// <summary>
		/// The settings of one section (source, destination or general) as the API shows them: the
		/// main and the advanced view model filled from the configuration. A platform without
		/// settings models gives two empty objects.
		/// </summary>
		public static BoxingSettings ExtractSettings(mireza.Migration.Core.Configuration configuration, SettingsType settingsType, IMapper mapper)
		{
			var types = SettingsTypesOf(settingsType, configuration);
			if (types == null)
			{
				return new BoxingSettings { MainSettings = new object(), AdvancedSettings = new object() };
			}

			return new BoxingSettings
			{
				MainSettings = mapper.Map(ConvertTo(types[2], configuration), types[2], types[0]) ?? Activator.CreateInstance(types[0]),
				AdvancedSettings = mapper.Map(ConvertTo(types[3], configuration), types[3], types[1]) ?? Activator.CreateInstance(types[1]),
			};
		}

		// A domain model of the given type with the values of the configuration (Convert<T> for a
		// type known only at run time).
		private static object ConvertTo(Type domainType, mireza.Migration.Core.Configuration configuration)
		{
			var obj = Activator.CreateInstance(domainType);
			foreach (var p in domainType.GetProperties().Where(p => p.CanWrite))
			{
				GetConfigValue<object>(configuration, obj, p);
			}
			return obj;
		}

		public void MapSource(SourcePlatform source, object settings)
		{
			SourceSettingsControllers.TryGetValue(source, out var controller);
			this.MapSettings(SettingsType.Source, source.ToString(), SettingsTypesOf(controller), settings);
		}

		public void MapDestination(DestinationPlatform destination, object settings)
		{
			DestinationSettingsControllers.TryGetValue(destination, out var controller);
			this.MapSettings(SettingsType.Destination, destination.ToString(), SettingsTypesOf(controller), settings);
		}

		public void MapGeneral(object settings)
		{
			this.DeserializeGeneralSettings(settings);
		}

		// Request settings (a JSON object) into the view model of the platform, checked, and on to the
		// configuration.
		private void MapSettings(SettingsType settingsType, string platform, Type[] types, object settings)
		{
			if (settings == null)
			{
				return;
			}

			if (types == null)
			{
				this.AddErrorDetail(ErrorReason.ValidateValueError, $"{SettingsTypeString(settingsType)} platform '{platform}' has no settings that can be set here.");
				return;
			}

			try
			{
				string json = settings as string ?? JsonConvert.SerializeObject(settings);
				var flags = BindingFlags.Instance | BindingFlags.NonPublic;
				var model = typeof(SettingsResolver).GetMethod(nameof(DeserializeSettings), flags)
					.MakeGenericMethod(types).Invoke(this, new object[] { settingsType, json });
				typeof(SettingsResolver).GetMethods(flags).Single(m => m.Name == nameof(UpdateConfiguration) && m.GetParameters().Length == 1)
					.MakeGenericMethod(types).Invoke(this, new[] { model });
			}
			catch (TargetInvocationException ex)
			{
				Log.Error(ex.InnerException, "Error when deserialize {0} settings.", settingsType);
				this.AddErrorDetail(ErrorReason.InternalError, $"Error when deserialize {SettingsTypeString(settingsType)} settings.");
			}
		}

		/// <summary>
		/// The view model of one section: first the values the configuration has, then the values of
		/// the request's JSON object laid over them (names matched without case, nested objects into
		/// nested models, "advancedSettings" into AdvancedSettings), then the request's values are
		/// checked and their files stored.
		/// </summary>
		private TViewModel DeserializeSettings<TViewModel, TAdvancedModel, TDomain, TAdvancedDomain>(SettingsType settingsType, string data)
			where TViewModel : class, IConfigurationModel<TAdvancedModel>
			where TAdvancedModel : class
			where TDomain : class
			where TAdvancedDomain : class
		{
			var viewModel = this.mapper.Map<TViewModel>(Convert<TDomain>(this.Configuration)) ?? (TViewModel)Activator.CreateInstance(typeof(TViewModel));
			viewModel.AdvancedSettings = this.mapper.Map<TAdvancedModel>(Convert<TAdvancedDomain>(this.Configuration)) ?? (TAdvancedModel)Activator.CreateInstance(typeof(TAdvancedModel));

			var context = new ResolveContext<TViewModel, TAdvancedModel, TDomain, TAdvancedDomain>
			{
				viewModel = viewModel,
				resolver = this,
				settingsType = settingsType,
				appliedProperties = new List<PropertyInfo>()
			};

			IDictionary<string, object> values = string.IsNullOrWhiteSpace(data) ? null : JsonConvert.DeserializeObject<ExpandoObject>(data, new ExpandoObjectConverter());
			if (values == null)
			{
				return viewModel;
			}

			var properties = typeof(TViewModel).GetProperties().ToDictionary(p => p.Name.ToLower(), p => p);
			foreach (var item in values)
			{
				this.DeserializeCustomProperty(viewModel, properties, item, false, ref context);
			}

			this.DeserializeCustomSettings<TViewModel, TAdvancedModel>(settingsType, viewModel, context.appliedProperties);
			this.ValidateSettings<TViewModel, TAdvancedModel>(settingsType, viewModel, context.appliedProperties);

			return viewModel;
		}
	}
}
