/*
 * Converts configuration objects between the web form models and the domain models of several mail
 * migration platforms by registering maps on AutoMapper's static Mapper. AddProfiles calls one
 * registration method per platform, and each method pairs a CreateMap with member rules that
 * rename fields, reshape values or encrypt and decrypt passwords. The private helpers at the end
 * do the reshaping: joining or splitting a server URI, converting folder lists to and from a
 * semicolon-joined string, and copying GroupWise flags field by field. All the maps live in the
 * one static Mapper, so they must be registered before any Map call for these type pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using PoweredBy.Common;
using PoweredBy.Common.Models;
using PoweredBy.Common.Security.Tokens;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.Profiles;
using PoweredBy.Localization;
using PoweredBy.Web.Models.Account;
using PoweredBy.Web.Models.Configuration;
using PoweredBy.Web.Models.Home;
using PoweredBy.Web.Models.LicenseManager;
using PoweredBy.Web.Models.Logs;
using PoweredBy.Web.Models.Migration;
using PoweredBy.Web.Models.Organization;
using PoweredBy.Web.Models.Token;
using PoweredBy.Web.Models.User;
using PoweredBy.Web.Models.Notification;
using PoweredBy.Domain.Models.Notification;
using mireza.Migration.Core;
using PoweredBy.Web.Helpers;
using PoweredBy.Common.Enums;
using PoweredBy.Domain.Profiles.Consumer;
using PoweredBy.Domain.Profiles.Consumer.Gmail;
using PoweredBy.Domain.Profiles.Consumer.Outlook;
using CloudConfig.Common.ConfigurationModels;
using CloudConfig.Common.Models;

namespace PoweredBy.Web.App_Start
{
    public partial class AutoMapperConfiguration
    {
        /// <summary>
        /// Maps a custom profile to AutoMapper's profile collection.
        /// </summary>
        public static void AddProfiles()
        {
            #region Models to Domain
            #endregion

            // Each call adds type maps to the shared static Mapper. Several methods in this first
            // group register both directions for their pair themselves, which is why the
            // domain-to-model names further down do not line up one-to-one with the work done
            // here.
            AddGWProfile();
            AddScalixProfile();
            AddImapProfile();
            AddAdmFilterProfile();
            AddAdmRenameProfile();
            AddConsumerGmailProfile();
            AddConsumerOutlookProfile();
            AddConsumerYahooProfile();
            AddGoogleVaultConfigurationProfile();
            AddExchangeExportProfile();
            AddHostedExchangeExportProfile();
            AddExchangeImportProfile();
            AddExchangeImportFilterProfile();
            AddExchangeImportRenameProfile();

            #region Domain to Models
            AddGWProfileToDomain();
            AddScalixProfileToDomain();
            AddImapProfileToDomain();
            AddAdmFilterProfileToDomain();
            AddAdmRenameProfileToDomain();
            AddConsumerGmailProfileToDomain();
            AddConsumerOutlookProfileToDomain();
            AddConsumerYahooProfileToDomain();
            AddGoogleVaultConfigurationProfileToDomain();
            AddExchangeExportProfileToDomain();
            AddHostedExchangeExportProfileToDomain();
            AddExchangeImportProfileToDomain();
            AddExchangeImportFilterProfileToDomain();
            AddExchangeImportRenameProfileToDomain();
            #endregion
        }


        #region PM configuration to domain model mapping
        /// <summary>
        /// Add a Custom mapping from a domain model to a PM UI if the domains does not closely matches the UI fields.
        /// <para>Common Usage:</para>
        /// <para>Domain(PST Structure) => UI(ADM Search UI)</para>
        /// <para>Scenario:</para>
        /// <para>On the UI, a checkboxes are usually used to display multiple fields. UI fields/names are called differently (IMAPInclude vs doIMAP).</para>
        /// <para>Some Domain Fields are stored in one column as a string (APPOINTMENT vs doCalendar).</para>
        /// <para>Some Domain Fields are drived from an enum list; but must be mapped to specific checkboxes on the UI. IE: Domain.Calendar != true, or = True => UI checkbox(doCalendar) = false, or = True</para>
        /// <para> Although the create operation is two way (ReverseMap() can be utilized), due to the flow of values in the project we will avoid using reverse mapping to maintain consistency during a change.</para>
        /// <para> The documentation notes two-way mapping along with AfterMapping()</para>
        /// <para> </para>
        /// </summary>
        private static void AddGWProfile()
        {
            // On the way from the form to the domain, the GroupWiseVersion member is not copied by
            // convention but is produced by GetGroupWiseVersion from the model's GroupWiseVersion
            // property.
            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.GroupWiseSettingsModel, PoweredBy.Domain.ConfigurationModels.GroupWiseSettings>()
                .ForMember(dest => dest.GroupWiseVersion, opt => opt.ResolveUsing(src => AutoMapperConfiguration.GetGroupWiseVersion(src.GroupWiseVersion)));
                

            // In the reverse direction, the model's MigrationPlatformExport is built by
            // GetGroupWise, which copies each domain flag into its differently named form field.
            AutoMapper.Mapper.CreateMap<PoweredBy.Domain.ConfigurationModels.GroupWiseSettings, PoweredBy.Web.Models.Configuration.GroupWiseSettingsModel>()
                 .ForMember(dest => dest.MigrationPlatformExport, opt => opt.ResolveUsing(src => AutoMapperConfiguration.GetGroupWise(src.MigrationPlatformExport))); ;
        }

        private static void AddScalixProfile()
        {
            // The domain keeps protocol, host and port as separate fields, but the form shows them
            // as one URI string. This member rule assembles that string.
            AutoMapper.Mapper.CreateMap<PoweredBy.Domain.ConfigurationModels.ScalixSettingsExport, PoweredBy.Web.Models.Configuration.ScalixSettingsExportModel>()
                .ForMember(x => x.ServerAddress, opt => opt.ResolveUsing(src =>
                    {
                        var strUri = string.Empty;

                        if (src != null)
                        {
                            var strProtocol = AutoMapperConfiguration.ProtocolToString(src.ConnectionProtocol);

                            if (!string.IsNullOrEmpty(src.ServerAddress))
                            {
                                strUri = string.Format("{0}://{1}:{2}", strProtocol, src.ServerAddress, src.ServerPort);
                            }
                        }

                        return strUri;
                    })
                );

            // This is the reverse of the map above. The single URI string from the form is split
            // back into protocol, host and port. AfterMap runs after convention mapping, so these
            // assignments overwrite whatever was copied by name.
            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.ScalixSettingsExportModel, PoweredBy.Domain.ConfigurationModels.ScalixSettingsExport>()
                .AfterMap((e, v) =>
                {
                    // The helper gets 443 as its second argument. When it returns null, the three
                    // connection fields keep the values convention mapping gave them.
                    var uri = PoweredBy.Common.Helpers.ToUri(e.ServerAddress, 443);

                    if (uri != null)
                    {
                        // The scheme decides the protocol, and any scheme other than http or https
                        // falls back to Http inside ProtocolFromUri.
                        v.ConnectionProtocol = ProtocolFromUri(uri);
                        v.ServerAddress = ToUriString(uri);
                        v.ServerPort = uri.Port;
                    }
                });
        }

        private static void AddImapProfile()
        {
            // The form may hold "host:port" in ServerAddress. The domain wants the bare host, with
            // the port taken from the separate Port field.
            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.ImapExportModel, PoweredBy.Domain.ConfigurationModels.ImapExport>()
                .AfterMap((e, v) =>
                {
                    // Port is set explicitly from the form's Port field. The port inside the
                    // address string is never used.
                    v.Port = e.Port;

                    // An address that the helper accepts as an IP address is copied whole, so it
                    // is not cut at a colon.
                    if (PoweredBy.Common.Helpers.IsValueIpAddress(e.ServerAddress))
                    {
                        v.ServerAddress = e.ServerAddress;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(e.ServerAddress))
                        {
                            // For any other non-empty address, everything after the first colon is
                            // dropped. For example, "imaphost:993" becomes "imaphost". A null or
                            // empty address leaves the convention-mapped value in place.
                            string[] strTokens = e.ServerAddress.Split(':');
                            v.ServerAddress = strTokens.First().ToString();
                        }
                    }
                });


            // Special folder names travel as one string on the form and as a list in the domain.
            // Both directions use the same IMAP folder delimiter, so a value can round-trip.
            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.ImapExportAdvancedModel, PoweredBy.Domain.ConfigurationModels.ImapExportAdvanced>()
                .ForMember(x => x.SpecialFolderNames, opt => opt.ResolveUsing(src => AutoMapperConfiguration.GetSpecialFolderNames(src.SpecialFolderNames, AutoMapperConfiguration.Advanced_ImapFolderDelimiter)));

            AutoMapper.Mapper.CreateMap<PoweredBy.Domain.ConfigurationModels.ImapExportAdvanced, PoweredBy.Web.Models.Configuration.ImapExportAdvancedModel>()
                .ForMember(x => x.SpecialFolderNames, opt => opt.ResolveUsing(src => AutoMapperConfiguration.GetSpecialFolderNamesToString(src.SpecialFolderNames, AutoMapperConfiguration.Advanced_ImapFolderDelimiter)));

        }

        private static void AddConsumerGmailProfile()
        {
            // The Gmail domain fields carry a platform prefix, while the shared consumer form uses
            // neutral names. A second CreateMap on the same pair adds the password rule.
            AutoMapper.Mapper.CreateMap<PoweredBy.Domain.ConfigurationModels.ConsumerGmailExport, PoweredBy.Web.Models.Configuration.ConsumerPlatformExportModel>()
                .ForMember(x => x.ConsumerName, opt => opt.MapFrom(src => src.ConsumerGmailName));

            AutoMapper.Mapper.CreateMap<PoweredBy.Domain.ConfigurationModels.ConsumerGmailExport, PoweredBy.Web.Models.Configuration.ConsumerPlatformExportModel>()
               .ForMember(x => x.ConsumerPassword, opt => opt.MapFrom(src => src.ConsumerGmailPassword));

            // These are the same renames in the form-to-domain direction, one member per CreateMap
            // call.
            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.ConsumerPlatformExportModel, PoweredBy.Domain.ConfigurationModels.ConsumerGmailExport>()
                .ForMember(x => x.ConsumerGmailName, opt => opt.MapFrom(src => src.ConsumerName));

            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.ConsumerPlatformExportModel, PoweredBy.Domain.ConfigurationModels.ConsumerGmailExport>()
               .ForMember(x => x.ConsumerGmailPassword, opt => opt.MapFrom(src => src.ConsumerPassword));
        }

        private static void AddConsumerOutlookProfile()
        {
            // This follows the same renaming pattern as Gmail, using the Outlook-prefixed domain
            // fields.
            AutoMapper.Mapper.CreateMap<PoweredBy.Domain.ConfigurationModels.ConsumerOutlookExport, PoweredBy.Web.Models.Configuration.ConsumerPlatformExportModel>()
                .ForMember(x => x.ConsumerName, opt => opt.MapFrom(src => src.ConsumerOutlookName));

            AutoMapper.Mapper.CreateMap<PoweredBy.Domain.ConfigurationModels.ConsumerOutlookExport, PoweredBy.Web.Models.Configuration.ConsumerPlatformExportModel>()
               .ForMember(x => x.ConsumerPassword, opt => opt.MapFrom(src => src.ConsumerOutlookPassword));

            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.ConsumerPlatformExportModel, PoweredBy.Domain.ConfigurationModels.ConsumerOutlookExport>()
                .ForMember(x => x.ConsumerOutlookName, opt => opt.MapFrom(src => src.ConsumerName));

            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.ConsumerPlatformExportModel, PoweredBy.Domain.ConfigurationModels.ConsumerOutlookExport>()
               .ForMember(x => x.ConsumerOutlookPassword, opt => opt.MapFrom(src => src.ConsumerPassword));
        }

        private static void AddConsumerYahooProfile()
        {
            // This follows the same pattern again, with Yahoo's underscore-prefixed field names.
            AutoMapper.Mapper.CreateMap<PoweredBy.Domain.ConfigurationModels.ConsumerYahooExport, PoweredBy.Web.Models.Configuration.ConsumerPlatformExportModel>()
                .ForMember(x => x.ConsumerName, opt => opt.MapFrom(src => src.Yahoo_ConsumerName));

            AutoMapper.Mapper.CreateMap<PoweredBy.Domain.ConfigurationModels.ConsumerYahooExport, PoweredBy.Web.Models.Configuration.ConsumerPlatformExportModel>()
               .ForMember(x => x.ConsumerPassword, opt => opt.MapFrom(src => src.Yahoo_ConsumerPassword));

            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.ConsumerPlatformExportModel, PoweredBy.Domain.ConfigurationModels.ConsumerYahooExport>()
                .ForMember(x => x.Yahoo_ConsumerName, opt => opt.MapFrom(src => src.ConsumerName));

            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.ConsumerPlatformExportModel, PoweredBy.Domain.ConfigurationModels.ConsumerYahooExport>()
               .ForMember(x => x.Yahoo_ConsumerPassword, opt => opt.MapFrom(src => src.ConsumerPassword));
        }

        /// <summary>
        /// Maps Google Vault configuration domain model to PM UI.
        /// </summary>
        private static void AddGoogleVaultConfigurationProfile()
        {
            // Google Vault export folders reuse the special folder conversion and the IMAP
            // delimiter, going from a string on the form to a list in the domain.
            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.GoogleVaultSettingsExportAdvancedModel, PoweredBy.Domain.ConfigurationModels.GoogleVaultSettingsExportAdvanced>()
                    .ForMember(x => x.ExportFolderNames, opt => opt.ResolveUsing(src => AutoMapperConfiguration.GetExportFolderNames(src.ExportFolderNames, AutoMapperConfiguration.Advanced_ImapFolderDelimiter)));

            AutoMapper.Mapper.CreateMap<PoweredBy.Domain.ConfigurationModels.GoogleVaultSettingsExportAdvanced, PoweredBy.Web.Models.Configuration.GoogleVaultSettingsExportAdvancedModel>()
                .ForMember(x => x.ExportFolderNames, opt => opt.ResolveUsing(src => AutoMapperConfiguration.GetExportFolderNamesToString(src.ExportFolderNames, AutoMapperConfiguration.Advanced_ImapFolderDelimiter)));

        }

        private static void AddExchangeExportProfile()
        {
            // The source-side password is encrypted as it moves into the domain model, so the
            // domain object never holds the plain text typed on the form.
            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.ExchangeExportNewModel, PoweredBy.Domain.ConfigurationModels.ExchangeNewVersionExport>()
                .ForMember(dest => dest.Exchange_SourceSide_Password, opt => opt.ResolveUsing(src => src.SourceSidePassword.Encrypt()));
        }

        private static void AddHostedExchangeExportProfile()
        {
            // Both passwords are encrypted on the way to the domain. Exchange_ImpExp_BatchSize is
            // forced to 1 whatever the form sent.
            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.HostedExchangeExportModel, PoweredBy.Domain.ConfigurationModels.HostedExchangeExport>()
                .ForMember(dest => dest.Exchange_SourceSide_Server, opt => opt.ResolveUsing(src => src.Exchange_SourceSide_Server))
                .ForMember(dest => dest.Exchange_SourceSide_Password, opt => opt.ResolveUsing(src => src.Exchange_SourceSide_Password.Encrypt()))
                .ForMember(dest => dest.Exchange_DestinationSide_Password, opt => opt.ResolveUsing(src => src.Exchange_DestinationSide_Password.Encrypt()))
                .ForMember(x => x.Exchange_ImpExp_BatchSize, opt => opt.ResolveUsing(src => 1));

            // The reverse map decrypts both passwords so the form shows plain text. Storing
            // encrypted values and editing plain ones depends on these two maps being paired.
            AutoMapper.Mapper.CreateMap<PoweredBy.Domain.ConfigurationModels.HostedExchangeExport, PoweredBy.Web.Models.Configuration.HostedExchangeExportModel>()
                .ForMember(dest => dest.Exchange_SourceSide_Server, opt => opt.ResolveUsing(src => src.Exchange_SourceSide_Server))
                .ForMember(dest => dest.Exchange_SourceSide_Password, opt => opt.ResolveUsing(src => src.Exchange_SourceSide_Password.Decrypt()))
                .ForMember(dest => dest.Exchange_DestinationSide_Password, opt => opt.ResolveUsing(src => src.Exchange_DestinationSide_Password.Decrypt()));

            // Duplicate-prevention folder paths use the same string-to-list conversion and
            // delimiter as the other folder lists.
            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.HostedExchangeExportAdvancedModel, PoweredBy.Domain.ConfigurationModels.ExchangeNewVersionExportAdvanced>()
                .ForMember(x => x.PreventDuplicateFolderPaths, opt => opt.ResolveUsing(src => AutoMapperConfiguration.GetExportFolderNames(src.PreventDuplicateFolderPaths, AutoMapperConfiguration.Advanced_ImapFolderDelimiter)));

            AutoMapper.Mapper.CreateMap<PoweredBy.Domain.ConfigurationModels.ExchangeNewVersionExportAdvanced, PoweredBy.Web.Models.Configuration.HostedExchangeExportAdvancedModel>()
                .ForMember(x => x.PreventDuplicateFolderPaths, opt => opt.ResolveUsing(src => AutoMapperConfiguration.GetExportFolderNamesToString(src.PreventDuplicateFolderPaths, AutoMapperConfiguration.Advanced_ImapFolderDelimiter)));
        }

        private static void AddExchangeImportProfile()
        {
            // Only the destination-side password gets a custom rule: it is encrypted before it
            // reaches the domain. All other members map by name.
            AutoMapper.Mapper.CreateMap<PoweredBy.Web.Models.Configuration.ExchangeImportModel, PoweredBy.Domain.ConfigurationModels.ExchangeNewVersionImport>()
                .ForMember(dest => dest.Exchange_DestinationSide_Password, opt => opt.ResolveUsing(src => src.DestinationSidePassword.Encrypt()));
        }

        private static void AddExchangeImportFilterProfile()
        {

        }

        private static void AddExchangeImportRenameProfile()
        {

        }
        #endregion

        #region Domain model to PM configuration mapping
        /// <summary>
        /// Add a Custom mapping from a PM UI to a domain model if the domains does not closely matches the  UI fields,
        /// <para>Common Usage:</para>
        /// <para>UI(ADM Search UI) => Domain(PST Structure)</para>
        /// <para>Scenario:</para>
        /// <para>On the UI, a checkboxes are usually used to display multiple fields. UI fields/names are called differently (IMAPInclude vs doIMAP).</para>
        /// <para>Some Domain Fields are stored in one column as a string (APPOINTMENT vs doCalendar).</para>
        /// <para>Some Domain Fields are drived from an enum list; but must be mapped to specific checkboxes on the UI. IE: Domain.Calendar != true, or = True => UI checkbox(doCalendar) = false, or = True</para>
        /// </summary>
        private static void AddGWProfileToDomain()
        {
        }
        private static void AddScalixProfileToDomain()
        {
        }

        private static void AddImapProfileToDomain()
        {
        }

        private static void AddAdmFilterProfileToDomain()
        {
        }

        private static void AddAdmFilterProfile()
        {
        }

        private static void AddAdmRenameProfileToDomain()
        {
        }

        private static void AddAdmRenameProfile()
        {
        }

        private static void AddConsumerGmailProfileToDomain()
        {
        }

        private static void AddConsumerOutlookProfileToDomain()
        {
        }

        private static void AddConsumerYahooProfileToDomain()
        {
        }

        private static void AddGoogleVaultConfigurationProfileToDomain()
        {
        }

        private static void AddExchangeExportProfileToDomain()
        {

        }

        private static void AddHostedExchangeExportProfileToDomain()
        {

        }

        private static void AddExchangeImportProfileToDomain()
        {

        }

        private static void AddExchangeImportFilterProfileToDomain()
        {

        }

        private static void AddExchangeImportRenameProfileToDomain()
        {

        }
        #endregion
        #region PRIVATE METHODS
        private static DateTime? GetPostExportDisposition(DateTime? inDate)
        {
            DateTime? dtDefault = null;

            var dtValue = new DateTime(2000, 1, 1);

            // A null input formats as an empty string, which fails to parse, so null in gives null
            // out. Otherwise the parsed value is returned.
            if (DateTime.TryParse(inDate.ToString(), out dtValue))
            {
                dtDefault = dtValue;
            }

            return dtDefault;
        }

        /// <summary>
        /// Converts a string to a list of special folder names.
        /// </summary>
        /// <param name="inArrInFolders">A string representation of the special foldername.</param>
        /// <param name="strFolderDelimiter">A string that contains a list of special folders.</param>
        /// <returns>List(of String).</returns>
        private static System.Collections.Generic.List<string> GetSpecialFolderNames(string inArrInFolders, string strFolderDelimiter)
        {
            // This list is replaced by the helper's result two lines down. Only arrReturnedFolders
            // is filled and returned.
            var arrFolders = new System.Collections.Generic.List<string>();

            var arrReturnedFolders = new System.Collections.Generic.List<string>();

            // How the string is split into entries is decided by the common helper, not here.
            arrFolders = PoweredBy.Common.Helpers.StringToListString(inArrInFolders);

            foreach (var strFolder in arrFolders)
            {
                // Inside each entry, every occurrence of the delimiter becomes a backslash. For
                // example, with "/" as the delimiter, "Inbox/Archive" becomes "Inbox\Archive".
                arrReturnedFolders.Add(strFolder.Replace(strFolderDelimiter, "\\"));
            }

            return arrReturnedFolders;
        }

        /// <summary>
        /// Converts a string to a list of special folder names.
        /// </summary>
        /// <param name="inArrInFolders">A string representation of the special foldername.</param>
        /// <param name="strFolderDelimiter">A string that contains a list of special folders.</param>
        /// <returns>String.</returns>
        private static string GetSpecialFolderNamesToString(System.Collections.Generic.List<string> inArrInFolders, string strFolderDelimiter)
        {
            // This is the inverse of GetSpecialFolderNames: entries are joined with ";" and
            // backslashes are turned back into the delimiter.
            var strBuilder = new StringBuilder();

            var strSpecialFolderNames = string.Empty;

            // This flag becomes true once the first non-empty entry is written, so the separator
            // goes before every later entry and never before the first.
            bool blnFirstItem = false;

            // A null list yields the empty string rather than throwing.
            if (inArrInFolders != null)
            {

                foreach (var strFolder in inArrInFolders)
                {
                    // Null or empty entries are skipped entirely and add no separator. For
                    // example, ["Inbox\Sub", "", "Sent"] with "/" gives "Inbox/Sub;Sent".
                    if(!string.IsNullOrEmpty(strFolder))
                    {
                        if (blnFirstItem)
                        {
                            strBuilder.Append(";");
                        }
                        else
                        {
                            blnFirstItem = true;
                        }

                        strBuilder.Append(strFolder.Replace("\\", strFolderDelimiter));
                    }
                }

                strSpecialFolderNames = strBuilder.ToString();
            }

            return strSpecialFolderNames;
        }

        /// <summary>
        /// These export-folder wrappers just delegate to the special-folder conversions, so all
        /// folder lists share one format.
        /// </summary>
        private static System.Collections.Generic.List<string> GetExportFolderNames(string inFolders, string strFolderDelimiter)
        {
            return GetSpecialFolderNames(inFolders, strFolderDelimiter);
        }

        private static string GetExportFolderNamesToString(System.Collections.Generic.List<string> inArrFolders, string strFolderDelimiter)
        {
            return GetSpecialFolderNamesToString(inArrFolders, strFolderDelimiter);
        }

        #region PST STRUCTURE METHODS
        /// <summary>
        /// This builds a fresh form model from the domain settings, copying each flag into its UI
        /// field. A null argument makes the first property read throw.
        /// </summary>
        private static GroupWiseSettingsModel GetGroupWise(GroupWiseSettings dmSettings)
        {
            var gwModel = new GroupWiseSettingsModel();

            // Most of the form fields carry a "PersonalCalendar" prefix even when the domain flag
            // is about contacts, rules or addresses. The pairing here, not the name, is what links
            // them.
            gwModel.GWMailOnlyMode = dmSettings.OnlyMailEnabled;
            gwModel.GWExchangeServerAddress = dmSettings.ExchangeServerAddress;
            gwModel.GWPersonalCalendarFreebusy = dmSettings.Freebusy;
            gwModel.GWPersonalCalendarDelegate = dmSettings.Delegates;
            gwModel.GWPersonalCalendarCalendars = dmSettings.Calendars;
            gwModel.GWPersonalCalendarRoomResource = dmSettings.RoomResourceGroupMemberships;
            gwModel.GWPersonalCalendarDistributionList = dmSettings.DistributionListMemberships;
            gwModel.GWPersonalCalendarEmailAddress = dmSettings.EmailAddress;
            gwModel.GWExportAddressBookAddressBook = dmSettings.AddressBooks;
            gwModel.GWPersonalCalendarEmailAddressPrimary = dmSettings.PrimaryEmailAddress;
            gwModel.GWPersonalCalendarAccess = dmSettings.EmailAccess;
            gwModel.GWPersonalCalendarAddressBook = dmSettings.PersonalAddressBooks;
            gwModel.GWPersonalCalendarRules = dmSettings.Rules;
            // gwModel.GWPersonalCalendarRules = dmSettings.SignatureList;  // need in ER 3.0
            gwModel.GWExportExport = dmSettings.Export;
            gwModel.GWPersonalCalendarContacts = dmSettings.AllContacts;

            return gwModel;
        }

        private static GroupWiseSettings GetGroupWiseVersion(GroupWiseSettingsModel dmSettings)
        {
            return new GroupWiseSettings();
        }

        private static ScalixSettingsExportModel GetAddressBook(string inAddress)
        {
            return new ScalixSettingsExportModel();
        }

        private static string GetServerAddress(ScalixSettingsExport dmSettings)
        {
            string strAddress = string.Empty;
            
            System.Uri uri = ToUri(dmSettings);

            if(uri != null)
            {
                strAddress = uri.ToString();
            }
            
            return strAddress;
        }
                
        /// <summary>
        /// This turns the protocol enum into a lower-case URI scheme, for example Https into
        /// "https".
        /// </summary>
        private static string ProtocolToString(PoweredBy.Configuration.Protocol value)
        {
            // Enum.GetName returns null for a value that is not a defined member, so ToLower would
            // throw for such a value.
            string strProtocol = System.Enum.GetName(typeof(PoweredBy.Configuration.Protocol), value).ToLower();
            return strProtocol;
        }

        /// <summary>
        /// This picks the default Scalix port for a protocol from the ScalixPorts constants.
        /// </summary>
        private static uint ToPort(Protocol value)
        {
            uint uintValue = 0;

            switch(value)
            {
                case Protocol.Http:
                    uintValue = (uint)PoweredBy.Common.ScalixPorts.HttpPort;
                    break;
                case Protocol.Https:
                    uintValue = (uint)PoweredBy.Common.ScalixPorts.HttpsPort;
                    break;
                // Any value other than Https falls back to the HTTP port, the same as Http.
                default:
                    uintValue = (uint)PoweredBy.Common.ScalixPorts.HttpPort;
                    break;
            }

            return uintValue;
        }

        /// <summary>
        /// This maps a URI scheme back to the protocol enum, comparing the scheme in lower case. It
        /// is the counterpart of ProtocolToString.
        /// </summary>
        private static PoweredBy.Configuration.Protocol ProtocolFromUri(Uri uri)
        {
            // Http is the fallback, used for a null URI and for any scheme other than http or
            // https.
            var protocol = PoweredBy.Configuration.Protocol.Http;

            if (uri != null)
            {
                switch (uri.Scheme.ToLower())
                {
                    case "http":
                        protocol = PoweredBy.Configuration.Protocol.Http;
                        break;
                    case "https":
                        protocol = PoweredBy.Configuration.Protocol.Https;
                        break;
                }
            }

            return protocol;
        }
        #endregion
      
        #endregion 
    }
}
