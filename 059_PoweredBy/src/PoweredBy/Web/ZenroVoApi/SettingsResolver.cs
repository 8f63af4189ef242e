/*
 * Turns incoming settings payloads into values on a migration Configuration and collects problems
 * as ErrorDetail entries in Errors instead of throwing. Parsed JSON dictionaries are walked
 * recursively onto a view model by reflection (DeserializeCustomProperty into
 * DeserializeTargetProperty), with a ResolveContext passed by ref recording each property that was
 * set. Properties are checked against localized required, range and pattern attributes, base64
 * file properties are decoded into Files, and the view model is then mapped through AutoMapper
 * into domain models whose properties are copied onto Configuration. The static Properties cache
 * indexes Configuration's properties by name and is shared by the write direction (SetConfigValue)
 * and the read direction (Convert, GetConfigValue).
 */
using PoweredBy.Common.Constants;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.ZenroVoApi.Attributes;
using PoweredBy.Web.RFC7807;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PoweredBy.Common.Extensions;
using mireza.Common;
using System.Runtime.InteropServices;
using AutoMapper;
using System.Runtime.CompilerServices;
using NLog;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using mireza.Migration.Core;
using PoweredBy.Domain.Attributes;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Localization.Attributes;

namespace PoweredBy.Web.ZenroVoApi
{
	public partial class SettingsResolver
	{
		// Insert logging ability
		private static readonly Logger Log = LogManager.GetLogger("ZenroVo");

		// Mapper between view models and domain models
		private IMapper mapper;

		// Settings Resolver constructor
		public SettingsResolver(mireza.Migration.Core.Configuration configuration, ResolveSettingsMode resolveMode, IMapper mapper)
		{
			// A null configuration is replaced with a new one, so later reflection writes always
			// have a target object.
			Configuration = configuration ?? new mireza.Migration.Core.Configuration();
			Errors = new List<ErrorDetail>();
			Files = new Dictionary<string, IList<byte>>();
			// The mode sets how far validation reaches: in Create mode every top-level view model
			// property is validated, otherwise only the properties passed in as selected.
			resolveSettingsMode = resolveMode;
			this.mapper = mapper;
		}

		// Setting model saving errors
		public IList<ErrorDetail> Errors { get; private set; }

		// Setting model files
		public IDictionary<string, IList<byte>> Files { get; private set; }

		// Production Configuration
		public mireza.Migration.Core.Configuration Configuration { get; private set; }

		// Resolve settigns mode
		private ResolveSettingsMode resolveSettingsMode { get; }

		// Migration configuration dictionary
		private static readonly Lazy<IDictionary<string, PropertyInfo>> Properties = new Lazy<IDictionary<string, PropertyInfo>>(()
			=> typeof(mireza.Migration.Core.Configuration).GetProperties()
				.ToDictionary(x => x.Name, x => x));

		#region Publics
		// Deserialize general Migration Settings
		public void DeserializeGeneralSettings(dynamic data)
		{
			try
			{
				// Null data returns without adding an error and leaves Configuration unchanged.
				if (data == null)
				{
					return;
				}
				// The dynamic payload is serialized back to a JSON string so it can go through the
				// same string-based DeserializeSettings path as the other settings types.
				string JSONData = JsonConvert.SerializeObject(data);
				var dataModel = this.DeserializeSettings<GeneralMigrationModel, GeneralMigrationAdvancedModel, PoweredBy.Domain.ConfigurationModels.Domain.GeneralMigration, PoweredBy.Domain.ConfigurationModels.Domain.GeneralMigrationAdvanced>(SettingsType.General, JSONData);
				// The configuration is written only if Errors is still empty, and that list counts
				// errors from any earlier call on this resolver because it is never cleared.
				this.UpdateConfiguration<GeneralMigrationModel, GeneralMigrationAdvancedModel, PoweredBy.Domain.ConfigurationModels.Domain.GeneralMigration, PoweredBy.Domain.ConfigurationModels.Domain.GeneralMigrationAdvanced>(dataModel);
			}
			catch (Exception ex)
			{
				// Any failure is logged and turned into an InternalError entry rather than
				// rethrown, so callers must inspect Errors to learn whether the call succeeded.
				string error = "Error when deserialize general settings.";
				Log.Error(ex, error);
				this.AddErrorDetail(ErrorReason.InternalError, error);
			}
		}

		// Deserialize Source Setting Model
		private TViewModel DeserializeSourceSettings<TViewModel, TAdvancedModel, TDomain, TAdvancedDomain>(string data)
			where TViewModel : class, IConfigurationModel<TAdvancedModel>
			where TAdvancedModel : class
			where TDomain : class
			where TAdvancedDomain : class
			=> this.DeserializeSettings<TViewModel, TAdvancedModel, TDomain, TAdvancedDomain>(SettingsType.Source, data);

		// Deserialize Destination Setting Model
		private TViewModel DeserializeDestinationSettings<TViewModel, TAdvancedModel, TDomain, TAdvancedDomain>(string data)
			where TViewModel : class, IConfigurationModel<TAdvancedModel>
			where TAdvancedModel : class
			where TDomain : class
			where TAdvancedDomain : class
			=> this.DeserializeSettings<TViewModel, TAdvancedModel, TDomain, TAdvancedDomain>(SettingsType.Destination, data);

		// Import the file settings of the model
		private void ValidateSettings<TViewModel, TAdvancedModel>(SettingsType settingsType, TViewModel model, List<PropertyInfo> selectedProperies)
			where TViewModel : class, IConfigurationModel<TAdvancedModel>
		{
			// With no selected properties nothing is imported, even if the model carries file
			// values.
			if (selectedProperies == null || selectedProperies.Count == 0)
			{
				return;
			}
			// Only properties marked with FileAttribute are considered, and the intersection with
			// the selected list keeps just those that were actually supplied.
			var dataProperties = model.GetType().GetProperties()
				.Where(x => ReadAttributes<FileAttribute>(x).Count() > 0).ToList();
			ImportFileSettings(dataProperties.Intersect(selectedProperies), model, false);
			var advancedDataProperties = model.AdvancedSettings.GetType().GetProperties()
				.Where(x => ReadAttributes<FileAttribute>(x).Count() > 0).ToList();
			ImportFileSettings(advancedDataProperties.Intersect(selectedProperies), model.AdvancedSettings, true);

			// Store the base64 files and reference them in the configuration
			void ImportFileSettings(IEnumerable<PropertyInfo> properties, object obj, bool isAdvanced)
			{
				foreach (PropertyInfo e in properties)
				{
					// A property can carry one FileAttribute per settings type, and the first one
					// matching the current type is used. Its Name must also be a Configuration
					// property, or the value is ignored.
					FileAttribute fileAttribute = ReadAttributes<FileAttribute>(e).Where(x => x.SettingsType == settingsType).FirstOrDefault();
					if (fileAttribute != null && Properties.Value.ContainsKey(fileAttribute.Name))
					{
						try
						{
							var property = Properties.Value[fileAttribute.Name];
							string base64File = e.GetValue(obj) as string;
							// Null, empty or non-string values are skipped, leaving the view model
							// and Configuration as they were.
							if (!string.IsNullOrEmpty(base64File))
							{
								// The decoded bytes go into Files under the attribute name,
								// replacing any earlier file with that name. Both the
								// Configuration property and the view model property are then set
								// to that name, so they hold a key into Files instead of the
								// base64 text. If decoding throws, none of the three writes
								// happens.
								this.Files[fileAttribute.Name] = System.Convert.FromBase64String(base64File);
								property.SetValue(this.Configuration, fileAttribute.Name);
								e.SetValue(obj, fileAttribute.Name);
							}
						}
						catch (FormatException ex)
						{
							// Malformed base64 is reported as InvalidBase64StringFormat with the
							// dotted property path, while any other failure, such as a property
							// type that cannot take a string, becomes InternalError.
							Log.Error(ex, "Could not convert value to base 64 string ({0})", e.Name);
							this.AddErrorDetail(ErrorReason.InvalidBase64StringFormat, $"value {PropertyDescripter(settingsType, e, isAdvanced)} can't be converted to base64, or format is not valid.");
						}
						catch (Exception ex)
						{
							Log.Error(ex, "Some problem when save the file reference ({0})", e.Name);
							this.AddErrorDetail(ErrorReason.InternalError, $"value {PropertyDescripter(settingsType, e, isAdvanced)} can't be saved, please try again.");
						}
					}
				}
			}
		}

		// Read attributes 
		public static IList<TAttribute> ReadAttributes<TAttribute>(PropertyInfo property)
		{
			// Returns every matching attribute, including repeated ones, and an empty list when
			// there are none.
			return property.GetCustomAttributes(typeof(TAttribute)).Cast<TAttribute>().ToList();
		}

		// Read the attribute 
		public static TAttribute ReadAttribute<TAttribute>(PropertyInfo property) where TAttribute : Attribute
		{
			// Returns null when the attribute is absent. Reflection throws AmbiguousMatchException
			// if the property carries more than one, so this helper suits only single-use
			// attributes.
			return property.GetCustomAttribute(typeof(TAttribute)) as TAttribute;
		}

		// Update the configuration
		private void UpdateConfiguration<TViewModel, TAdvancedModel, TDomainModel, TAdvancedDomainModel>(object model)
			where TViewModel : class, IConfigurationModel<TAdvancedModel>
		{
			if (this.Errors.Count() == 0)
			{
				// The cast throws InvalidCastException if the object is not the expected view
				// model type.
				var modeldata = (TViewModel)model;
				UpdateConfiguration<TViewModel, TAdvancedModel, TDomainModel, TAdvancedDomainModel>(this.Configuration, modeldata, this.mapper);
			}
		} 

		// Update into the configuration
		public static void UpdateConfiguration<TViewModel, TAdvancedModel, TDomainModel, TAdvancedDomainModel>
			(mireza.Migration.Core.Configuration configuration, TViewModel data, IMapper mapper)
			where TViewModel : class, IConfigurationModel<TAdvancedModel>
		{
			mireza.Migration.Core.Configuration config = configuration;
			// The whole view model and its AdvancedSettings are mapped separately. Advanced values
			// are copied after the main ones, so if both domain models map to the same
			// Configuration property, the advanced value wins.
			TDomainModel global = mapper.Map<TDomainModel>(data);
			TAdvancedDomainModel advanced = mapper.Map<TAdvancedDomainModel>(data.AdvancedSettings);
			typeof(TDomainModel).GetProperties().ToList().ForEach(e =>
			{
				SetConfigValue(config, global, e); 
			});
			if (advanced != null)
			{
				typeof(TAdvancedDomainModel).GetProperties().ToList().ForEach(e =>
				{
					SetConfigValue(config, advanced, e);
				});
			}
		}

		// Setting the value to the cofiguration model class
		private static void SetConfigValue<T>(mireza.Migration.Core.Configuration config, T obj, PropertyInfo prop)
		{
			// The Configuration property is found by the domain property's mapping name rather
			// than its CLR name. Names with no matching Configuration property are skipped
			// silently, while a value of the wrong type makes SetValue throw.
			string name = PoweredBy.Domain.ConfigurationManagment.SqlConfigurationProvider.GetMappingName(prop);

			if (Properties.Value.ContainsKey(name))
			{
				Properties.Value[name].SetValue(config, prop.GetValue(obj, null));
			}
		}

		// Validate the custom setting models
		private void DeserializeCustomSettings<TViewModel, TAdvancedModel>(SettingsType settingsType, TViewModel viewModel, List<PropertyInfo> selectedProperies)
			where TViewModel : IConfigurationModel<TAdvancedModel>
		{
			// A null view model skips validation and adds no errors.
			if (viewModel == null)
			{
				return;
			}
			var classproperties = typeof(TViewModel).GetProperties();
			classproperties.ToList().ForEach(e =>
			{
				// In Create mode every property is checked, so missing required values are caught.
				// In other modes only properties that were supplied are checked.
				if (this.resolveSettingsMode == ResolveSettingsMode.Create || selectedProperies.Contains(e))
				{
					ValidateRequired(e, viewModel);
					ValidateRange(e, viewModel);
					ValidateRegularExpression(e, viewModel);
				}
			});
			// Advanced properties are checked only when selected, even in Create mode, and get
			// range and pattern checks but no required check.
			if (viewModel.AdvancedSettings != null)
			{
				var advancedProperties = typeof(TAdvancedModel).GetProperties();
				advancedProperties.ToList().ForEach(e =>
				{
					if (selectedProperies.Contains(e))
					{
						ValidateRange(e, viewModel.AdvancedSettings, true);
						ValidateRegularExpression(e, viewModel.AdvancedSettings, true);
					}
				});
			}

			// This is the required validation attribute
			void ValidateRequired(PropertyInfo property, object data, bool isAdvanced = false)
			{
				var validation = ReadAttribute<LocalizedRequiredAttribute>(property);
				// Attributes that need a ValidationContext are skipped, because IsValid is called
				// here with the value alone.
				if (validation == null || validation.RequiresValidationContext)
				{
					return;
				}
				var value = property.GetValue(data);
				// Properties marked Readonly never raise a required error.
				if (!validation.IsValid(value) && ReadAttribute<ReadonlyAttribute>(property) == null)
				{
					this.AddErrorDetail(ErrorReason.ValidateValueError, validation.FormatErrorMessage(PropertyDescripter(settingsType, property, isAdvanced)));
				}
			}

			// This is the range validation attribute
			void ValidateRange(PropertyInfo property, object data, bool isAdvanced = false)
			{
				var validation = ReadAttribute<LocalizedRangeAttribute>(property);
				if (validation == null)
				{
					return;
				}
				var value = property.GetValue(data);
				long convertedValue;
				// The range is checked only when the value's text parses as a long. For example, 5
				// against a 1..3 range adds an error, while null, "abc" or 2.5 are not checked at
				// all.
				if ((long.TryParse(value != null ? value.ToString() : null, out convertedValue) && !validation.IsValid(value)))
				{
					this.AddErrorDetail(ErrorReason.ValidateValueError,
						validation.FormatErrorMessage(PropertyDescripter(settingsType, property, isAdvanced)));
				}
			}

			// This is the regular expression validation attribute
			void ValidateRegularExpression(PropertyInfo property, object data, bool isAdvanced = false)
			{
				var validation = ReadAttribute<LocalizedRegularExpressionAttribute>(property);
				if (validation == null)
				{
					return;
				}
				var value = property.GetValue(data);
				// Null values are not matched against the pattern, so an omitted optional field
				// passes.
				if (value != null && !validation.IsValid(value))
				{
					this.AddErrorDetail(ErrorReason.ValidateValueError,
						validation.FormatErrorMessage(PropertyDescripter(settingsType, property, isAdvanced)));
				}
			}
		}
		#endregion

		#region Formatters
		// Add into the Error Setting collection
		private void AddErrorDetail(ErrorReason errorReason, string message)
		{
			// Errors only accumulate, so the same message can appear more than once.
			Errors.Add(new ErrorDetail()
			{
				Reason = errorReason,
				Message = message
			});
		}

		// Resolve the settings type into a string
		private string SettingsTypeString(SettingsType settingsType)
		{
			// Produces the camel-cased first segment of an error path. Any SettingsType other than
			// the three listed throws NotSupportedException.
			switch (settingsType)
			{
				case (SettingsType.Source):
					return (SettingsType.Source.ToString().ToCamelCase());
				case (SettingsType.Destination):
					return (SettingsType.Destination.ToString().ToCamelCase());
				case (SettingsType.General):
					return (SettingsType.General.ToString().ToCamelCase());
				default:
					throw new NotSupportedException();
			}
		}

		// Setting the description of the property
		private string PropertyDescripter(SettingsType settingsType, PropertyInfo property, bool isAdvanced)
		{
			// Builds a dotted path of the form type, optional advancedSettings, optional section
			// name, then property name, each camel-cased.
			string res = SettingsTypeString(settingsType) + ".";
			if (isAdvanced)
			{
				res += nameof(IConfigurationModel<object>.AdvancedSettings).ToCamelCase() + ".";
			}
			var attributes = ReadAttributes<SettingsSectionAttribute>(property);
			SettingsSectionAttribute settingsSection = null;
			if (attributes != null)
			{
				// When a property has several section attributes, Source picks the one whose
				// Source matches MigrationPlatform and Destination the one matching
				// MigrationPlatformImport. General settings, or no match, fall back to the first
				// attribute.
				if (attributes.Count > 1)
				{
					if (settingsType == SettingsType.Source)
					{
						settingsSection = attributes.FirstOrDefault(x => x.Source.HasValue && x.Source.Value == this.Configuration.MigrationPlatform);
					}
					else if (settingsType == SettingsType.Destination)
					{
						settingsSection = attributes.FirstOrDefault(x => x.Destination.HasValue && x.Destination.Value == this.Configuration.MigrationPlatformImport);
					}
				}
				if (settingsSection == null)
				{
					settingsSection = attributes.FirstOrDefault();
				}
			}
			if (settingsSection != null)
			{
				res += settingsSection.SectionName.ToCamelCase() + "." + property.Name.ToCamelCase();
			}
			else
			{
				res += property.Name.ToCamelCase();
			}
			return res;
		}

		// Convert Model to Configuration Class 
		private static T Convert<T>(mireza.Migration.Core.Configuration data)
			where T : class
		{
			// T needs a public parameterless constructor. Values are copied from Configuration by
			// mapping name, the reverse of SetConfigValue.
			T obj = Activator.CreateInstance(typeof(T)) as T;
			foreach (var p in typeof(T).GetProperties())
			{
				GetConfigValue<T>(data, obj, p);
			}
			return obj;
		}

		// Settings value to configuration
		private static void GetConfigValue<T>(mireza.Migration.Core.Configuration config, T obj, PropertyInfo prop)
            where T : class
		{
			string name = PoweredBy.Domain.ConfigurationManagment.SqlConfigurationProvider.GetMappingName(prop);
			if (Properties.Value.ContainsKey(name))
			{
				// Properties without a matching Configuration name keep their default values.
				prop.SetValue(obj, Properties.Value[name].GetValue(config, null), null);
			}
		}
		#endregion

		#region Helpers
		// Deserialize Settings with custom object model
		private void DeserializeCustomProperty<TViewModel, TAdvancedModel, TDomain, TAdvancedDomain>
			(object obj, IDictionary<string, PropertyInfo> properties, KeyValuePair<string, object> source,
			bool isAdvanced, ref ResolveContext<TViewModel, TAdvancedModel, TDomain, TAdvancedDomain> context)
			where TViewModel : class, IConfigurationModel<TAdvancedModel>
			where TAdvancedModel : class
			where TDomain : class
			where TAdvancedDomain : class
		{
			// Handles one key of a parsed JSON object. The properties dictionary must be keyed by
			// lowercase names, because the key is lowercased before lookup, which makes matching
			// case-insensitive.
			Log.Trace("DeserializeProperty key ({0})", source.Key);
			IDictionary<string, object> inner = source.Value as IDictionary<string, object>;
			PropertyInfo propertyInfo;
			// An unknown key leaves propertyInfo null, which selects the flattening branch for
			// objects and silent skipping for scalars.
			properties.TryGetValue(source.Key.ToLower(), out propertyInfo);
			if (inner != null)
			{
				Log.Trace("inner json object ({0})", source.Key);
				if (propertyInfo != null)
				{
					Log.Trace("found inner json object to map ({0}) on ({1})", propertyInfo.Name, obj.GetType().Name);
					// target property may exist, indicating that this custom deserialization logic needs to link it
					object child = null;
					// A nested object of the advanced model type fills the existing
					// AdvancedSettings instance instead of a new one. It is not assigned or
					// recorded as applied, and isAdvanced is switched on for every descendant's
					// error path.
					if (propertyInfo.PropertyType == typeof(TAdvancedModel))
					{
						child = context.viewModel.AdvancedSettings;
						isAdvanced = true;
					}
					else
					{
						// attempt to bind the new propertyInfo type
						child = Activator.CreateInstance(propertyInfo.PropertyType);
						// Any other nested type is created (a parameterless constructor is needed)
						// and assigned to the parent first, then filled in place by the recursion
						// below.
						this.DeserializeTargetProperty(propertyInfo, obj, child, isAdvanced, ref context);
					}

					// recursive call to inner child
					var childProperties = propertyInfo.PropertyType.GetProperties().ToDictionary(p => p.Name.ToLower(), p => p);
					foreach (KeyValuePair<string, object> item in inner)
					{
						this.DeserializeCustomProperty(child, childProperties, item, isAdvanced, ref context);
					}
				}
				else
				{
					// in this case, the property is not defined in the base object, use the parent for recursive call (consumption as config or "advance settings")
					foreach (KeyValuePair<string, object> item in inner)
					{
						// An unknown nested object is flattened: its keys are applied to the same
						// parent. For example, {"section": {"port": 5}} with no "section" property
						// sets the parent's "port".
						this.DeserializeCustomProperty(obj, properties, item, isAdvanced, ref context);
					}
				}
			}
			else if (propertyInfo != null && source.Value != null)
			{
				// enum and custom type conversion code, handle nested and complex types here
				Log.Trace("json property ({0}) has simple value ({1}) ({2})", propertyInfo.Name, source.Key, source.Value.GetType());
				// Json.NET yields whole numbers as Int64, so they are narrowed to int. A value
				// such as 3000000000 fails TryParse and is reported as InvalidFormatParameter.
				if (propertyInfo.PropertyType == typeof(int) && source.Value.GetType() == typeof(Int64))
				{
					int result;
					if (int.TryParse(source.Value.ToString(), out result))
					{
						this.DeserializeTargetProperty(propertyInfo, obj, result, isAdvanced, ref context);
					}
					else
					{
						Log.Warn("value ({0}) is not parseable to type Int", propertyInfo.Name);
						this.AddErrorDetail(ErrorReason.InvalidFormatParameter,
							$"value {PropertyDescripter(context.settingsType, propertyInfo, isAdvanced)} is not correct, please check the format and try again.");
					}
				}
				else if (propertyInfo.PropertyType.IsEnum && source.Value.GetType() == typeof(Int64))
				{
					// Numeric enum values are narrowed to int the same way. A failure to store the
					// value is caught and reported by DeserializeTargetProperty.
					int result;
					if (int.TryParse(source.Value.ToString(), out result))
					{
						this.DeserializeTargetProperty(propertyInfo, obj, result, isAdvanced, ref context);
					}
					else
					{
						Log.Warn("value ({0}) is not parseable to type Int", propertyInfo.Name);
						this.AddErrorDetail(ErrorReason.InvalidFormatParameter,
							$"value {PropertyDescripter(context.settingsType, propertyInfo, isAdvanced)} is not correct, please check the format and try again.");
					}
				}
				else if (propertyInfo.PropertyType.IsEnum && source.Value.GetType() == typeof(string))
				{
					// an enum may be supplied as an integer or a string labelled representation
					try
					{
						// Enum names are matched case-insensitively, and numeric strings are
						// accepted too. An unknown name throws and becomes InvalidFormatParameter.
						object value = Enum.Parse(propertyInfo.PropertyType, source.Value.ToString(), true);
						this.DeserializeTargetProperty(propertyInfo, obj, value, isAdvanced, ref context);
					}
					catch (Exception ex)
					{
						Log.Warn(ex, "value ({0}) is not parseable to type Enum", propertyInfo.Name);
						this.AddErrorDetail(ErrorReason.InvalidFormatParameter,
							$"value {PropertyDescripter(context.settingsType, propertyInfo, isAdvanced)} is not correct, please check the format and try again.");
					}
				}
				else if (propertyInfo.PropertyType == typeof(List<NameValueStringPair>))
				{
					var nameValuePairs = new List<NameValueStringPair>();
					var customProperties = source.Value as IList<object>;
					// Each element is read through dynamic binding and must expose lowercase name
					// and value members.
					foreach (dynamic item in customProperties)
					{
						nameValuePairs.Add(new NameValueStringPair()
						{
							Name = item.name,
							Value = item.value
						});
					}
					this.DeserializeTargetProperty(propertyInfo, obj, nameValuePairs, isAdvanced, ref context);
				}
				else if (propertyInfo.PropertyType == typeof(List<string>))
				{
					List<string> strFormatsList = new List<string>();
					var customProperties = source.Value as IList<object>;
					foreach (dynamic item in customProperties)
					{
						// Each element is added through dynamic conversion to string, so it must
						// be a string value.
						strFormatsList.Add(item);
					}
					this.DeserializeTargetProperty(propertyInfo, obj, strFormatsList, isAdvanced, ref context);
				}
				else if (propertyInfo.PropertyType == typeof(List<ExtendedMapiPropertyName>))
				{
					var extendedMapiPropertyNameList = new List<ExtendedMapiPropertyName>();
					var customProperties = source.Value as IList<object>;
					foreach (dynamic item in customProperties)
					{
						// Each element must expose guid, name and type members, read dynamically.
						extendedMapiPropertyNameList.Add(new ExtendedMapiPropertyName()
						{
							Guid = item.guid,
							Name = item.name,
							Type = item.type
						});
					}
					this.DeserializeTargetProperty(propertyInfo, obj, extendedMapiPropertyNameList, isAdvanced, ref context);
				}
				else 
				{
					// check if the property type has custom property overrides
					SettingsSectionAttribute attr = ReadAttributes<SettingsSectionAttribute>(propertyInfo)
						.FirstOrDefault(s => !String.IsNullOrEmpty(s.ChildProperty));
					if (attr != null)
					{
						// There is a custom section, we will reconstruct the object so that the property is mapped to a specific property.
						object customTypeSetting = Activator.CreateInstance(propertyInfo.PropertyType);
						PropertyInfo customProperty = customTypeSetting.GetType().GetProperties()
							.FirstOrDefault((s) => s.Name == attr.ChildProperty);
						// If the wrapper type has no property with the ChildProperty name, the
						// value is dropped without an error.
						if (customProperty != null)
						{
							customProperty.SetValue(customTypeSetting, source.Value);
							this.DeserializeTargetProperty(propertyInfo, obj, customTypeSetting, isAdvanced, ref context);
						}
					}
					else
					{
						// Everything else is assigned as received, and a type mismatch is caught
						// and reported by DeserializeTargetProperty.
						this.DeserializeTargetProperty(propertyInfo, obj, source.Value, isAdvanced, ref context);
					}
				}
			}
		}

		// Deserialize custom properties into the setting class
		private void DeserializeTargetProperty<TViewModel, TAdvancedModel, TDomain, TAdvancedDomain>
			(PropertyInfo propertyInfo, object obj, object target, bool isAdvanced, ref ResolveContext<TViewModel, TAdvancedModel, TDomain, TAdvancedDomain> context)
			where TViewModel : class, IConfigurationModel<TAdvancedModel>
			where TAdvancedModel : class
			where TDomain : class
			where TAdvancedDomain : class
		{
			try
            { 
				// A property is recorded as applied only after SetValue succeeds. A failure
				// becomes an InvalidFormatParameter error rather than an exception.
				propertyInfo.SetValue(obj, target);
				context.appliedProperties.Add(propertyInfo);
            }
            catch (Exception ex)
			{
				Log.Error(ex, "Can't set the setting value ({0})", propertyInfo.Name);
				this.AddErrorDetail(ErrorReason.InvalidFormatParameter, $"value {PropertyDescripter(context.settingsType, propertyInfo, isAdvanced)} is not correct, please check the format and try again.");
			}
		}
		#endregion

		// State shared while deserializing a settings model
		private struct ResolveContext<TViewModel, TAdvancedModel, TDomain, TAdvancedDomain>
			where TViewModel : class, IConfigurationModel<TAdvancedModel>
			where TAdvancedModel : class
			where TDomain : class
			where TAdvancedDomain : class
		{
			/// <summary>
			/// Passed by ref through the recursion so every level shares the same fields. The
			/// appliedProperties list collects each property that was set.
			/// </summary>
			public TViewModel viewModel;
			public SettingsResolver resolver;
			public SettingsType settingsType;
			public List<PropertyInfo> appliedProperties;
		}
	}
}
