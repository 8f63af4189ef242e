/*
 * Makes a property required only when the Office export or import model's advanced settings choose
 * ModernOAuth2Token authentication, or, when inverted, only when they choose another method.
 */
using mireza.Migration.Core;
using PoweredBy.Localization.Attributes;
using System;
using System.ComponentModel.DataAnnotations;

namespace PoweredBy.Domain.ConfigurationModels
{
	[AttributeUsage(AttributeTargets.Property)]
	public class ModernAuthRequiredAttribute : LocalizedRequiredAttribute
	{
		private bool Invert { get; set; }

		public ModernAuthRequiredAttribute(bool invert = false)
		{
			this.Invert = invert;
		}

		protected override ValidationResult IsValid(object value, ValidationContext validationContext)
		{
			// Example: with invert false and a model using another method, false equals false, so
			// the property passes without a value.
			if (this.IsModernAuth(validationContext.ObjectInstance) == this.Invert)
			{
				return ValidationResult.Success;
			}
			return base.IsValid(value, validationContext);
		}

		private bool IsModernAuth(object model)
		{
			if (model is OfficeExportModel oem)
			{
				return oem.AdvancedSettings.AuthenticationMethod == ExchangeWSAuthenticationMethod.ModernOAuth2Token;
			}
			if(model is OfficeImportModel om)
			{
				return om.AdvancedSettings.AuthenticationMethod == ExchangeWSAuthenticationMethod.ModernOAuth2Token;
			}
			// Models of any other type count as not modern.
			return false;
		}
	}
}
