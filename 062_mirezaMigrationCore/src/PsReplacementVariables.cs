/*
 * Defines the "[!name]" placeholder tokens used in PowerShell script templates, the regexes that
 * find tokens, keywords, leading digits and comments in those scripts, and the builder of the
 * name/value list that fills the tokens in. The static constructor fills the keyword list and the
 * default settings, compiles the Numbers, Variables, Replacements and Comments patterns, and then
 * calls InitKeywords, which reads the list and so must run after it. GetReplacementVariables takes
 * either the import or the export credentials from the Configuration, adds a base64 certificate
 * for Exchange Online, and then lays per-user values over them when a UserConfiguration is given.
 * All five regexes are public settable static properties shared by the whole process, so replacing
 * one changes it for every caller.
 */
using mireza.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Standard placeholders for PowerShell Replacements.
    /// </summary>
    public class PsReplacementVariables
    {

        #region Standard Variables

        /// <summary>
        /// Every token has the "[!" name "]" form, with a name made of letters, digits, hyphens or
        /// spaces and at most 50 characters, which is exactly what the Variables and Replacements
        /// patterns accept.
        /// </summary>
        public const string AdminEmail = "[!admin-email]";
        public const string AdminPassword = "[!admin-password]";
        public const string AdminDomain = "[!admin-domain]";
        public const string AdminHostName = "[!admin-hostname]";
        public const string AdminSharepointUrl = "[!admin-sharepoint-url]";
        public const string AppId = "[!app-id]";
        public const string Organization = "[!organization]";
        public const string CertificatePassword = "[!certificate-password]";
        public const string CertificateString = "[!certificate-base64-string]";
        public const string UserExportName = "[!user-exportname]";
        public const string UserImportName = "[!user-importname]";
        public const string UserPassword = "[!user-password]";
        public const string UserGivenName = "[!user-givenname]";
        public const string UserFamilyName = "[!user-familyname]";
        public const string UserType = "[!user-type]";
        /// <summary>
        /// This token and the three below it are not filled by GetReplacementVariables.
        /// </summary>
        public const string ExchangeScript = "[!ps-exchange-script]";
        public const string PSRunspace = "[!ps-runspace]";
        public const string ObjectId = "[!object-id]";
        public const string ValidateSSLCertificates = "[!validate-ssl-certificates]";

        #endregion

        /// <summary>
        /// list of PowerShell reserved keywords
        /// </summary>
        private static List<string> ReservedKeywords;

        /// <summary>
        /// default usage location
        /// </summary>
        public static string UsageLocationDefaultValue;

        /// <summary>
        /// default subscription SKU
        /// </summary>
        public static string SubscriptionSkuDefaultValue;

        #region Compiled Regex Patterns


        static PsReplacementVariables()
        {
            // Each entry is appended verbatim into the Keywords pattern and matched
            // case-insensitively, so casing here has no effect and an entry must not contain regex
            // metacharacters.
            ReservedKeywords = new List<string>() { "Begin", "break", "catch", "continue", "Clean", "do", "else", "elseif", "End", "exit", "filter", "finally", "for", "foreach", "function", "if", "InputObject", "param", "Process", "return", "switch", "throw", "trap", "try", "until", "where", "while", "workflow" };

            // default values for settings
            UsageLocationDefaultValue = "US";
            SubscriptionSkuDefaultValue = "fe371a87-5ef5-4e08-a427-b78d17652e4a";

            // Only the first character is tested: "3abc" matches and "a3" does not.
            Numbers = new Regex("^[0-9]", RegexOptions.Compiled);

            // Matches a whole token such as "[!admin-email]" but captures only the "[!" opener.
            // Names with other characters or more than 50 characters, such as "[!user_type]", do
            // not match. Replacements below applies the same name rule and captures the name in
            // group "key", so "[!user-type]" yields key "user-type".
            Variables = new Regex("(\\[\\!)[ a-zA-Z0-9-]{1,50}]", RegexOptions.Compiled);

            // find all of the variables including placeholders
            Replacements = new Regex("\\[\\!(?<key>[ a-zA-Z0-9-]{1,50})]", RegexOptions.Compiled);

            // The first alternative lazily spans from "<#" or "=begin" to the nearest "#>" or
            // "=cut", across newlines, because [\S\s] takes any character. The second alternative
            // takes "#" through to one newline character, so a "#" comment on a final line with no
            // newline is not matched.
            Comments = new Regex("((=begin|<#)[\\S\\s]+?((=cut|#>)))|(#.*[\\n\\r])", RegexOptions.Compiled);

            // Must come after ReservedKeywords is assigned, because InitKeywords iterates that
            // list.
            InitKeywords();

        }

        /// <summary>
        /// Backing field for Keywords. InitKeywords replaces it through the property setter, and so
        /// can any outside caller.
        /// </summary>
        private static Regex _keywords;

        /// <summary>
        /// matches the PowerShell reserved keywords
        /// </summary>
        public static Regex Keywords
        {
            get => _keywords;
            set => _keywords = value;
        }

        /// <summary>
        /// matches text that starts with a digit
        /// </summary>
        public static Regex Numbers { get; set; }
       
        /// <summary>
        /// finds the variable placeholders
        /// </summary>
        public static Regex Variables { get; set; }
       
        /// <summary>
        /// find all of the variables including placeholders
        /// </summary>
        public static Regex Replacements { get; set; }

        /// <summary>
        /// finds all comments
        /// </summary>
        public static Regex Comments { get; set; }


        #endregion

        /// <summary>
        /// builds a list of name/value pair objects for use with find and replace in migrate.core
        /// </summary>
        /// <param name="configuration">configuration object</param>
        /// <param name="user">user configuration</param>
        /// <param name="import">true if is an import</param>
        /// <returns>a list of name/value pair strings</returns>
        public static List<NameValueStringPair> GetReplacementVariables(Configuration configuration, UserConfiguration user, bool import)
        {
            // A new list is built on every call. Entry order matters, because the later
            // FirstOrDefault lookups take the first entry with a given name.
            var replacementVariables = new List<NameValueStringPair>();

                // Import reads the plain Configuration properties. Export reads the matching
                // "*Export" properties.
                if (import)
                {
                    #region Import Replacements

                    // put the certificate string here - must be base64 encoded PFX per Microsoft documentation
                    if (configuration.IsExchangeOnline(import))
                    {
                        // The certificate path is required only when IsExchangeOnline(import)
                        // holds. Otherwise no CertificateString entry is added.
                        ThrowIf.Argument.IsEmpty(configuration.MicrosoftGraphPfxCertificatePath, "The Microsoft Graph PFX Certificate is not set in the configuration.");

                        var certificateBytes = CertificateHelper.GetFileData(configuration, configuration.MicrosoftGraphPfxCertificatePath);
                        // A null byte array from GetFileData stops the build with the given
                        // message.
                        ThrowIf.Argument.IsNull(certificateBytes, "Cannot read certificate file");

                        // Base64 output has 4 characters for every 3 input bytes, rounded up, so a
                        // 3-byte file gives 4 characters and a 4-byte file gives 8.
                        var base64String = Convert.ToBase64String(certificateBytes);

                        replacementVariables.Add(new NameValueStringPair
                        {
                            Name = CertificateString,
                            Value = StringUtil.EscapePs(base64String)
                        });
                    }

                    // This is the first AdminEmail entry and holds the raw admin name without
                    // EscapePs. It is the entry that the user block later finds and overwrites.
                    replacementVariables.Add(new NameValueStringPair { Name = AdminEmail, Value = configuration.ExchangeWsAdminName });
                    
                    // This range adds a second AdminEmail entry holding the escaped domain name,
                    // so the list carries the name twice. Organization is the text before the
                    // first dot of the domain: "example.onmicrosoft.com" gives "example", and a
                    // domain with no dot is used whole. A null domain name throws at IndexOf. A
                    // null certificate password becomes an empty string.
                    replacementVariables.AddRange(new List<NameValueStringPair>
                    {
                        new NameValueStringPair {Name = AdminHostName, Value = StringUtil.EscapePs(configuration.ExchangeWsAdminName)},
                        new NameValueStringPair {Name = AdminPassword, Value = StringUtil.EscapePs(configuration.ExchangeWsAdminPassword)},
                        new NameValueStringPair
                        {
                            Name = AppId, Value = StringUtil.EscapePs(configuration.MicrosoftGraphClientId)
                        }, // Azure AD App Client ID
                        new NameValueStringPair {Name = AdminDomain, Value = StringUtil.EscapePs(configuration.ExchangeWsDomainName)},
                        new NameValueStringPair { Name = CertificatePassword, Value = StringUtil.EscapePs(configuration.MicrosoftGraphPfxCertificatePassword ?? string.Empty)},  // may not be password protected
                        new NameValueStringPair
                        {
                            Name = AdminEmail, Value = StringUtil.EscapePs(configuration.ExchangeWsDomainName)
                        },
                        new NameValueStringPair
                        {
                            Name = Organization,
                            Value =
                                StringUtil.EscapePs(configuration.ExchangeWsDomainName.IndexOf('.') > -1
                                    ? configuration.ExchangeWsDomainName.Substring(0,
                                        configuration.ExchangeWsDomainName.IndexOf('.'))
                                    : configuration.ExchangeWsDomainName)
                        },
                        new NameValueStringPair
                        {
                            Name = AdminSharepointUrl, Value = StringUtil.EscapePs(configuration.SharePointAdminUrl)
                        }
                    });

                    #endregion
                }
                else
                {
                    #region Export Replacements

                    // make sure to use the export credentials here for export not the import credentials
                    var replaceVarName = replacementVariables.FirstOrDefault(o => o.Name.Equals(AdminEmail));
                    if (replaceVarName != null)
                    {
                        replaceVarName.Value = configuration.ExchangeWsAdminNameExport;
                    }

                    // put the certificate string here - must be base64 encoded PFX per Microsoft documentation
                    if (configuration.IsExchangeOnline(import))
                    {
                        // Same certificate rule as the import branch, but using the export path.
                        ThrowIf.Argument.IsEmpty(configuration.MicrosoftGraphPfxCertificatePathExport, "The Microsoft Graph PFX Certificate is not set in the configuration.");

                        var certificateBytes = CertificateHelper.GetFileData(configuration, configuration.MicrosoftGraphPfxCertificatePathExport);
                        ThrowIf.Argument.IsNull(certificateBytes, "Cannot read certificate file");

                        var base64String = Convert.ToBase64String(certificateBytes);
                        
                        replacementVariables.Add(new NameValueStringPair
                        {
                            Name = CertificateString,
                            Value = StringUtil.EscapePs(base64String)
                        });
                    }

                    // First AdminEmail entry for export, holding the raw export admin name.
                    replacementVariables.Add(new NameValueStringPair { Name = AdminEmail, Value = configuration.ExchangeWsAdminNameExport });

                    // Mirrors the import range field for field with the "*Export" values,
                    // including the second AdminEmail entry and the text before the first dot for
                    // Organization.
                    replacementVariables.AddRange(new List<NameValueStringPair>
                    {
                        new NameValueStringPair {Name = AdminHostName, Value = StringUtil.EscapePs(configuration.ExchangeWsAdminNameExport)},
                        new NameValueStringPair {Name = AdminPassword, Value = StringUtil.EscapePs(configuration.ExchangeWsAdminPasswordExport)},
                        new NameValueStringPair {Name = AppId, Value = StringUtil.EscapePs(configuration.MicrosoftGraphClientIdExport) }, // Azure AD App Client ID
                        new NameValueStringPair {Name = AdminDomain, Value = StringUtil.EscapePs(configuration.ExchangeWsDomainNameExport)},
                        new NameValueStringPair { Name = CertificatePassword, Value = StringUtil.EscapePs(configuration.MicrosoftGraphPfxCertificatePasswordExport ?? string.Empty)},  // may not be password protected
                        new NameValueStringPair {Name = AdminEmail, Value = StringUtil.EscapePs(configuration.ExchangeWsDomainNameExport)},
                        new NameValueStringPair {Name = Organization, Value = StringUtil.EscapePs(configuration.ExchangeWsDomainNameExport.IndexOf('.') > -1 ? configuration.ExchangeWsDomainNameExport.Substring(0, configuration.ExchangeWsDomainNameExport.IndexOf('.')) : configuration.ExchangeWsDomainNameExport)},
                        new NameValueStringPair {Name = AdminSharepointUrl,  Value = StringUtil.EscapePs(configuration.SharePointAdminUrlExport)}
                    });

                    #endregion
                }

                // With no user, only the configuration entries are returned.
                if (user != null)
                {
                    // FirstOrDefault finds the raw admin-name AdminEmail entry added before the
                    // range. The later entry, holding the domain, keeps its value.
                    var replaceVarName = replacementVariables.FirstOrDefault(o => o.Name.Equals(AdminEmail));
                    if (replaceVarName != null)
                    {
                        // Replaces that value with the user's import name, which is not passed
                        // through EscapePs, unlike UserImportName below.
                        replaceVarName.Value = user.ImportName;
                    }

                    // Each text field passes through EscapePs except UserType, which is the
                    // ObjectType value's ToString() text.
                    replacementVariables.AddRange(new List<NameValueStringPair>
                    {
                        new NameValueStringPair
                        {
                            Name = UserExportName, Value = StringUtil.EscapePs(user.ExportName)
                        },
                        new NameValueStringPair
                        {
                            Name = UserImportName, Value = StringUtil.EscapePs(user.ImportName)
                        },
                        new NameValueStringPair
                        {
                            Name = UserPassword, Value = StringUtil.EscapePs(user.Password)
                        },
                        new NameValueStringPair
                        {
                            Name = UserGivenName, Value = StringUtil.EscapePs(user.GivenName)
                        }, // first name
                        new NameValueStringPair {Name = UserFamilyName, Value = StringUtil.EscapePs(user.FamilyName)}, // last name
                        new NameValueStringPair {Name = UserType, Value = user.ObjectType.ToString()}
                    });
                }

            
            // The returned list may contain the same Name more than once, in the order it was
            // added.
            return replacementVariables;
        }

        /// <summary>
        /// Sets up the <see cref="Keywords"/> <see cref="Regex"/> automatically. Can be called programatically to reset the regex in case the list of <see cref="ReservedKeywords"/> is modified.
        /// </summary>
        public static void InitKeywords()
        {
            // For the first two keywords the loop builds "\bBegin\b|\bbreak\b|", and the trailing
            // pipe is removed before compiling.
            var keywordsPattern = new StringBuilder();

            // list of PowerShell reserved variables
            foreach (var keyword in ReservedKeywords)
            {
                // The \b boundaries keep a keyword from matching inside a longer word: "form" does
                // not match "for", but "for-x" does, because "-" is not a word character.
                keywordsPattern.Append(@"\b");
                keywordsPattern.Append(keyword);
                keywordsPattern.Append(@"\b|");
            }

            // TrimEnd removes only the final separator, since keyword names contain no pipes.
            // IgnoreCase makes "BEGIN" and "begin" both match.
            Keywords = new Regex(keywordsPattern.ToString().TrimEnd('|'),
                RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }
    }
}
