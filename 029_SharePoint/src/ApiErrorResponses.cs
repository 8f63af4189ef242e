/*
 * Describes the JSON body of an error reply as an envelope whose "error" object holds a code and a
 * message, the message carrying a "lang" and a "value". Newtonsoft maps each property by its
 * JsonProperty name, so the C# names can differ from the wire names.
 * SharePointRequestBase.CreateMigrationException deserializes a reply body into ErrorEnvelope and
 * uses Error.Message.Text as the exception message.
 */
using Microsoft.SharePoint.Client;
using NLog;
using mireza.Common;
using mireza.Migration.Core;
using mireza.Migration.SharePoint.Common;
using mireza.Migration.SharePoint.Common.Authentication;
using mireza.Migration.SharePoint.Common.Interfaces;
using Localization = mireza.Migration.SharePoint.Properties.Resources;
using Newtonsoft.Json;

internal sealed class ApiErrorResponses {
	/// <summary>
	/// Inner "error" object; Message stays null when the reply has no "message" member, and callers
	/// substitute a fallback text in that case.
	/// </summary>
	public sealed class ApiError {
		private string code;
		private LocalizedMessage message;
		public ApiError() {
		}
		[JsonProperty(PropertyName = "code")]
		public string Code {
			get {
				return this.code;
			}
			set {
				this.code = value;
			}
		}
		[JsonProperty(PropertyName = "message")]
		public LocalizedMessage Message {
			get {
				return this.message;
			}
			set {
				this.message = value;
			}
		}
	}
	public sealed class LocalizedMessage {
		private string language;
		private string text;
		public LocalizedMessage() {
		}
		[JsonProperty(PropertyName = "lang")]
		public string Language {
			get {
				return this.language;
			}
			set {
				this.language = value;
			}
		}
		[JsonProperty(PropertyName = "value")]
		public string Text {
			get {
				return this.text;
			}
			set {
				this.text = value;
			}
		}
	}
	/// <summary>
	/// Root of the deserialized reply.
	/// </summary>
	public sealed class ErrorEnvelope {
		private ApiError error;
		public ErrorEnvelope() {
		}
		[JsonProperty(PropertyName = "error")]
		public ApiError Error {
			get {
				return this.error;
			}
			set {
				this.error = value;
			}
		}
	}
}
