using System;

namespace mireza.Migration.Core
{
	public partial class Configuration
	{
	}

	/// <summary>
	/// Attribute usage is left at its default, so it can be placed on any target; each flag starts
	/// false, so a member gets no encryption, JSON storage or cleaning unless set.
	/// </summary>
	public class ConfigurationAttribute : Attribute
	{
		private bool encrypt;

		private bool serializeAsJson;

		private bool sanitize;

		public bool Encrypt
		{
			get
			{
				return this.encrypt;
			}
			set
			{
				this.encrypt = value;
			}
		}

		public bool SerializeAsJson
		{
			get
			{
				return this.serializeAsJson;
			}
			set
			{
				this.serializeAsJson = value;
			}
		}

		public bool Sanitize
		{
			get
			{
				return this.sanitize;
			}
			set
			{
				this.sanitize = value;
			}
		}

		public ConfigurationAttribute()
		{
		}
	}

	/// <summary>
	/// Both members start null until assigned; no value is checked.
	/// </summary>
	public class ConfigurationError
	{
		private string message;

		/// <summary>
		/// ConfigurationErrorSection is a value or reference type not shown here.
		/// </summary>
		private ConfigurationErrorSection section;

		public string Message
		{
			get
			{
				return this.message;
			}
			set
			{
				this.message = value;
			}
		}

		public ConfigurationErrorSection Section
		{
			get
			{
				return this.section;
			}
			set
			{
				this.section = value;
			}
		}

		public ConfigurationError()
		{
		}

		/// <summary>A MigrationErrorCode value; 0 when the error has no code.</summary>
		public int ErrorCode { get; set; }

		/// <summary>The one error that stands for an operation the instance may not run; compared by reference.</summary>
		public static readonly ConfigurationError OperationRestricted = new ConfigurationError();
	}

	/// <summary>Codes of configuration errors (ConfigurationError.ErrorCode); 0 is an error without a code.</summary>
	public enum MigrationErrorCode
	{
		Cancelled = 1
	}
}
