/*
 * Reads the "SqlConnection" connection string from configuration and, when the value looks like
 * Base64, decrypts it with Windows DPAPI in machine scope before returning it. Encrypt produces
 * exactly that Base64 form, so its output can be stored in configuration and is recognized again
 * by GetConnectionString.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PoweredBy.DataAccess
{
	public class ConnectionStringProvider : IConnectionStringProvider
	{
		private readonly IConfiguration _configuration;

		private const string SQL_CONNECTION_STRING = "SqlConnection";

		public ConnectionStringProvider(IConfiguration configuration)
		{
			this._configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
		}

		public string GetConnectionString()
		{
			string result = this._configuration.GetConnectionString(SQL_CONNECTION_STRING);

			if (IsEncrypted(result))
			{
				return this.Decrypt(result);
			}

			return result;
		}

		public string Decrypt(string encryptedConnectionstring)
		{
			byte[] encryptedBytes = Convert.FromBase64String(encryptedConnectionstring);
			// LocalMachine scope means the bytes only decrypt on the machine that protected them;
			// elsewhere Unprotect throws CryptographicException.
			byte[] decryptedBytes = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.LocalMachine);
			return Encoding.UTF8.GetString(decryptedBytes);
		}

		public string Encrypt(string connectionString)
		{
			byte[] encryptedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(connectionString), null, DataProtectionScope.LocalMachine);
			return Convert.ToBase64String(encryptedBytes);
		}

		private static bool IsEncrypted(string value)
		{
			// A length that is not a multiple of four cannot be Base64, so such a value is
			// returned as plain text.
			if (string.IsNullOrEmpty(value) || value.Length % 4 != 0)
			{
				return false;
			}

			// A plain connection string like "Host=db;Port=5432" fails here because ';' is not a
			// Base64 character, so it is returned unchanged.
			return value.All(c => char.IsLetterOrDigit(c) || c == '+' || c == '/' || c == '=');
		}
	}
}
