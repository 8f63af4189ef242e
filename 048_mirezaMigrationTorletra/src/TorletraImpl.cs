/*
 * Turns message content into an encrypted email for a destination address by delegating to a
 * MigrationManager that is configured through write-only properties. Callers set the properties
 * before the first GetBytes call. That call validates the required settings and builds the manager
 * from them. After the first generated result that carries a non-empty search key, the config is
 * rebuilt once with that key. Settings changed later reach the manager only through that single
 * rebuild.
 */
using System;
using System.Collections.Generic;
using mireza.Common;
using mireza.Common.Interfaces;
using Torletra.MailMigration;
using Torletra.MailMigration.Models;

namespace mireza.Migration.Torletra
{
	/// <summary>
	/// Derives from MarshalByRefObject, so callers in another application domain use this instance
	/// through a proxy instead of a copy.
	/// </summary>
	public class TorletraImpl : MarshalByRefObject, ITorletra
	{
		/// <summary>
		/// Only this setting has a getter; the caller's list reference is stored as given, so later
		/// edits to that list are seen by NewConfig.
		/// </summary>
		private List<string> _migrationDomains;
		public List<string> MigrationDomains
		{
			get { return _migrationDomains; }
			set { _migrationDomains = value; }
		}

		private string _defaultPolicyOwnerSmtpAddress;
		public string DefaultPolicyOwnerSmtpAddress
		{
			set { _defaultPolicyOwnerSmtpAddress = value; }
		}

		private string GetDefaultPolicyOwnerSmtpAddress()
		{
			return _defaultPolicyOwnerSmtpAddress;
		}

		private string _tokenId;
		public string TokenID
		{
			set { _tokenId = value; }
		}

		private string GetTokenId()
		{
			return _tokenId;
		}

		private string _secret;
		public string Secret
		{
			set { _secret = value; }
		}

		private string GetSecret()
		{
			return _secret;
		}

		private string _organizationPublicKey;
		public string OrganizationPublicKey
		{
			set { _organizationPublicKey = value; }
		}

		private string GetOrganizationPublicKey()
		{
			return _organizationPublicKey;
		}

		private string _migrationAcmHostName;
		public string MigrationAcmHostName
		{
			set { _migrationAcmHostName = value; }
		}

		private string GetMigrationAcmHostName()
		{
			return _migrationAcmHostName;
		}

		private string _migrationAccountsHostName;
		public string MigrationAccountsHostName
		{
			set { _migrationAccountsHostName = value; }
		}

		private string GetMigrationAccountsHostName()
		{
			return _migrationAccountsHostName;
		}

		private string _debugIncludeRecipientSmtpAddr;
		public string DebugIncludeRecipientSmtpAddr
		{
			set { _debugIncludeRecipientSmtpAddr = value; }
		}

		private string GetDebugIncludeRecipientSmtpAddr()
		{
			return _debugIncludeRecipientSmtpAddr;
		}

		private string _chilKatAssemblyFileNameOverride;
		public string ChilKatAssemblyFileNameOverride
		{
			set { _chilKatAssemblyFileNameOverride = value; }
		}

		private string GetChilKatAssemblyFileNameOverride()
		{
			return _chilKatAssemblyFileNameOverride;
		}

		private string _migrationVendor;
		public string MigrationVendor
		{
			set { _migrationVendor = value; }
		}

		private string GetMigrationVendor()
		{
			return _migrationVendor;
		}

		private string _migrationVendorVersion;
		public string MigrationVendorVersion
		{
			set { _migrationVendorVersion = value; }
		}

		private string GetMigrationVendorVersion()
		{
			return _migrationVendorVersion;
		}

		private string _migrationUuid;
		public string MigrationUuid
		{
			set { _migrationUuid = value; }
		}

		private string GetMigrationUuid()
		{
			return _migrationUuid;
		}

		private string _debugOverrideSenderSmtpAddr;
		public string DebugOverrideSenderSmtpAddr
		{
			set { _debugOverrideSenderSmtpAddr = value; }
		}

		private string GetDebugOverrideSenderSmtpAddr()
		{
			return _debugOverrideSenderSmtpAddr;
		}

		/// <summary>
		/// Guards creation of _mManager and the one-time config update; generation itself runs
		/// outside the lock, so calls can generate concurrently.
		/// </summary>
		private readonly object _lock = new object();
		/// <summary>
		/// Set once the search key has been pushed into the manager's config and never reset.
		/// </summary>
		private bool _configUpdated = false;
		private MigrationManager _mManager;

		public TorletraImpl()
		{
		}

		/// <summary>
		/// Returns the encrypted email bytes for the content, creating the manager on first use;
		/// any failure is rethrown as a plain Exception.
		/// </summary>
		public byte[] GetBytes(byte[] content, string destinationEmailAddress)
		{
			try
			{
				GeneratedResult generated;
				lock (_lock)
				{
					if (_mManager == null)
					{
						// The first config carries no search key; if validation throws here,
						// _mManager stays null and the next call tries again.
						_mManager = new MigrationManager(NewConfig(null));
					}
				}
				// Blocking on Result surfaces task failures as AggregateException, which the catch
				// below handles.
				generated = _mManager.GenerateTorletraEmail(content, destinationEmailAddress).Result;
				lock (_lock)
				{
					// Checked under the lock so that, when two calls both return a key, only the
					// first to enter applies the update and the second sees _configUpdated already
					// true.
					if (!_configUpdated && !string.IsNullOrEmpty(generated.SearchKey))
					{
						_mManager.UpdateConfig(NewConfig(generated.SearchKey));
						_configUpdated = true;
					}
				}
				return generated.EncryptedEmail;
			}
			catch (Exception ex)
			{
				// Only the message text is kept; the original exception type and stack trace are
				// not passed on.
				throw new Exception(ex.GetFlattenedMessage());
			}
		}

		/// <summary>
		/// Validates the settings, then copies all of them into a fresh Config; the search key is
		/// null on the first build.
		/// </summary>
		private Config NewConfig(string searchKeyHexEncoded)
		{
			ValidateConfiguration();
			return new Config
			{
				MigrationDomains = MigrationDomains,
				DefaultPolicyOwnerSmtpAddress = GetDefaultPolicyOwnerSmtpAddress(),
				TokenId = GetTokenId(),
				Secret = GetSecret(),
				OrganizationPublicKey = GetOrganizationPublicKey(),
				ChilKatAssemblyFileNameOverride = GetChilKatAssemblyFileNameOverride(),
				DebugIncludeRecipientSmtpAddr = GetDebugIncludeRecipientSmtpAddr(),
				MigrationAcmHostName = GetMigrationAcmHostName(),
				MigrationAccountsHostName = GetMigrationAccountsHostName(),
				MigrationVendor = GetMigrationVendor(),
				MigrationVendorVersion = GetMigrationVendorVersion(),
				MigrationUuId = GetMigrationUuid(),
				DebugOverrideSenderSmtpAddr = GetDebugOverrideSenderSmtpAddr(),
				EncryptedSearchKeyHexEncoded = searchKeyHexEncoded
			};
		}

		/// <summary>
		/// Only these four settings are required; every other setting may be null or empty when
		/// passed to Config.
		/// </summary>
		private void ValidateConfiguration()
		{
			if (MigrationDomains == null || MigrationDomains.Count == 0)
			{
				throw new Exception("The migration domain can't be null or empty.");
			}
			if (string.IsNullOrEmpty(GetDefaultPolicyOwnerSmtpAddress()))
			{
				throw new Exception("The default policy owner address can't be null or empty.");
			}
			if (string.IsNullOrEmpty(GetTokenId()))
			{
				throw new Exception("The tokenId can't be null or empty.");
			}
			if (string.IsNullOrEmpty(GetSecret()))
			{
				throw new Exception("The secret can't be null or empty.");
			}
		}
	}
}
