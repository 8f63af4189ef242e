/*
 * Reason codes for RFC 7807 problem-detail responses, covering internal, format, validation,
 * required and unique-key errors.
 */
using mireza.Migration.Core;
using Newtonsoft.Json;
using PoweredBy.Localization;

namespace PoweredBy.Web.RFC7807
{
	public enum ErrorReason
	{
		InternalError,
		InvalidFormatParameter,
		InvalidJsonFormat,
		ValidateValueError,
		InvalidBase64StringFormat,
		Required,
		UniqueKey
	}
}
