/*
 * Models the JSON of a groups collection response: the outer Group object carries the OData
 * context and a value array, and each element of that array is read into the nested Value class.
 * Newtonsoft.Json maps every camelCase key onto a property through JsonProperty attributes, with
 * private fields holding the data. Nothing here calls a service or checks the data; a caller
 * deserializes the response text into Group and walks Values. Keys that are absent leave reference
 * properties null and value-type properties at their defaults.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace mireza.Migration.ExchangeWS.O365Group
{
    public class Group
    {
        private string _odataContext;
        private IList<Value> _values;

        [JsonProperty("@odata.context")]
        public string OdataContext
        {
            get => _odataContext;
            set => _odataContext = value;
        }

        /// <summary>
        /// One entry per group in the response; null, not an empty list, when the value key is
        /// absent, so loops over Values need a null check.
        /// </summary>
        [JsonProperty("value")]
        public IList<Value> Values
        {
            get => _values;
            set => _values = value;
        }

        /// <summary>
        /// One group record; each property name matches its JSON key apart from the case of the
        /// first letter.
        /// </summary>
        public class Value
        {
            private string _id;
            /// <summary>
            /// Fields typed object accept whatever JSON arrives, including null; with default
            /// Json.NET settings a date-like string becomes a boxed DateTime and a JSON object or
            /// array becomes a JObject or JArray, so callers must test the runtime type.
            /// </summary>
            private object _deletedDateTime;
            private object _classification;
            /// <summary>
            /// Non-nullable DateTime: a missing key leaves DateTime.MinValue, and an explicit JSON
            /// null makes default deserialization throw instead of giving an empty value.
            /// </summary>
            private DateTime _createdDateTime;
            /// <summary>
            /// String lists such as this one stay null when their key is missing; an empty JSON
            /// array gives an empty list.
            /// </summary>
            private IList<string> _creationOptions;
            private string _description;
            private string _displayName;
            private IList<string> _groupTypes;
            private string _mail;
            /// <summary>
            /// Plain bool, so a missing mailEnabled key reads as false and cannot be told apart
            /// from an explicit false.
            /// </summary>
            private bool _mailEnabled;
            private string _mailNickname;
            private object _onPremisesLastSyncDateTime;
            private object _onPremisesSecurityIdentifier;
            private object _onPremisesSyncEnabled;
            private object _preferredDataLocation;
            private IList<string> _proxyAddresses;
            /// <summary>
            /// Same rule as _createdDateTime: MinValue when missing, an exception on a JSON null
            /// under default settings.
            /// </summary>
            private DateTime _renewedDateTime;
            private IList<string> _resourceBehaviorOptions;
            private IList<string> _resourceProvisioningOptions;
            /// <summary>
            /// Same as _mailEnabled: an absent key reads as false.
            /// </summary>
            private bool _securityEnabled;
            /// <summary>
            /// Kept as the raw string, so any visibility value in the JSON passes through
            /// unchecked.
            /// </summary>
            private string _visibility;
            /// <summary>
            /// Each entry arrives as whatever Json.NET builds for it, such as a JObject for a JSON
            /// object.
            /// </summary>
            private IList<object> _onPremisesProvisioningErrors;

            [JsonProperty("id")]
            public string Id
            {
                get => _id;
                set => _id = value;
            }

            [JsonProperty("deletedDateTime")]
            public object DeletedDateTime
            {
                get => _deletedDateTime;
                set => _deletedDateTime = value;
            }

            [JsonProperty("classification")]
            public object Classification
            {
                get => _classification;
                set => _classification = value;
            }

            [JsonProperty("createdDateTime")]
            public DateTime CreatedDateTime
            {
                get => _createdDateTime;
                set => _createdDateTime = value;
            }

            [JsonProperty("creationOptions")]
            public IList<string> CreationOptions
            {
                get => _creationOptions;
                set => _creationOptions = value;
            }

            [JsonProperty("description")]
            public string Description
            {
                get => _description;
                set => _description = value;
            }

            [JsonProperty("displayName")]
            public string DisplayName
            {
                get => _displayName;
                set => _displayName = value;
            }

            [JsonProperty("groupTypes")]
            public IList<string> GroupTypes
            {
                get => _groupTypes;
                set => _groupTypes = value;
            }

            [JsonProperty("mail")]
            public string Mail
            {
                get => _mail;
                set => _mail = value;
            }

            [JsonProperty("mailEnabled")]
            public bool MailEnabled
            {
                get => _mailEnabled;
                set => _mailEnabled = value;
            }

            [JsonProperty("mailNickname")]
            public string MailNickname
            {
                get => _mailNickname;
                set => _mailNickname = value;
            }

            [JsonProperty("onPremisesLastSyncDateTime")]
            public object OnPremisesLastSyncDateTime
            {
                get => _onPremisesLastSyncDateTime;
                set => _onPremisesLastSyncDateTime = value;
            }

            [JsonProperty("onPremisesSecurityIdentifier")]
            public object OnPremisesSecurityIdentifier
            {
                get => _onPremisesSecurityIdentifier;
                set => _onPremisesSecurityIdentifier = value;
            }

            [JsonProperty("onPremisesSyncEnabled")]
            public object OnPremisesSyncEnabled
            {
                get => _onPremisesSyncEnabled;
                set => _onPremisesSyncEnabled = value;
            }

            [JsonProperty("preferredDataLocation")]
            public object PreferredDataLocation
            {
                get => _preferredDataLocation;
                set => _preferredDataLocation = value;
            }

            [JsonProperty("proxyAddresses")]
            public IList<string> ProxyAddresses
            {
                get => _proxyAddresses;
                set => _proxyAddresses = value;
            }

            [JsonProperty("renewedDateTime")]
            public DateTime RenewedDateTime
            {
                get => _renewedDateTime;
                set => _renewedDateTime = value;
            }

            [JsonProperty("resourceBehaviorOptions")]
            public IList<string> ResourceBehaviorOptions
            {
                get => _resourceBehaviorOptions;
                set => _resourceBehaviorOptions = value;
            }

            [JsonProperty("resourceProvisioningOptions")]
            public IList<string> ResourceProvisioningOptions
            {
                get => _resourceProvisioningOptions;
                set => _resourceProvisioningOptions = value;
            }

            [JsonProperty("securityEnabled")]
            public bool SecurityEnabled
            {
                get => _securityEnabled;
                set => _securityEnabled = value;
            }

            [JsonProperty("visibility")]
            public string Visibility
            {
                get => _visibility;
                set => _visibility = value;
            }

            [JsonProperty("onPremisesProvisioningErrors")]
            public IList<object> OnPremisesProvisioningErrors
            {
                get => _onPremisesProvisioningErrors;
                set => _onPremisesProvisioningErrors = value;
            }
        }
    }
}
