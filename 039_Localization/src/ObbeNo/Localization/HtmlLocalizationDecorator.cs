/*
 * Provider wrapper that HTML-encodes text from another provider. Key lookups, plus the display
 * name and description of FieldInfo results, are encoded. The field name, formatted strings, enum
 * fields and resource-entry dictionaries pass through unchanged. For example, a stored <b>Save</b>
 * comes back as &lt;b&gt;Save&lt;/b&gt;.
 */
using PoweredBy.Localization;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;

namespace PoweredBy.Localization
{
	public class HtmlLocalizationDecorator : ILocalizationProvider
	{
        private readonly ILocalizationProvider innerLocalizationProvider;

		public HtmlLocalizationDecorator(ILocalizationProvider innerLocalizationProvider)
		{
			this.innerLocalizationProvider= innerLocalizationProvider;
		}

		public string Get(string key) => HttpUtility.HtmlEncode(this.innerLocalizationProvider.Get(key));
		public FieldInfo Get<TModel, TValue>(Expression<Func<TModel, TValue>> expression)
		{
				FieldInfo fieldInfo = this.innerLocalizationProvider.Get<TModel, TValue>(expression);
				// A new FieldInfo is built because its properties have private setters and cannot
				// be changed in place.
				return new FieldInfo( HttpUtility.HtmlEncode(fieldInfo.DisplayName), HttpUtility.HtmlEncode(fieldInfo.Description), fieldInfo.FieldName);

		}

		public Dictionary<string, string> GetAllResourceEntries(string resourceName) => this.innerLocalizationProvider.GetAllResourceEntries(resourceName);
		public string GetFormat(string key, params object[] args) => this.innerLocalizationProvider.GetFormat(key, args);
		public string GetLocalizedEnumField(Enum enumValue) => this.innerLocalizationProvider.GetLocalizedEnumField(enumValue);
	}
}
