// Stand-in for the Microsoft.Azure.KeyVault.Extensions library (not served by any registry): a key
// resolver for Key Vault key ids. Key Vault can't be reached here, so the vault's keys are kept on
// this machine: <StandInDataFolder>/KeyVault/<vault host>/keys/<name>/<version> (or
// .../keys/<name>/current), each file holding the key's bytes as base64.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.KeyVault.Core;
using StandIns;

namespace Microsoft.Azure.KeyVault
{
    public sealed class KeyVaultKeyResolver : IKeyResolver
    {
        private readonly Func<string, string, string, Task<string>> _authenticationCallback;

        /// <summary>
        /// The callback gets an access token for the vault; the local vault needs none, so it is
        /// kept but not called.
        /// </summary>
        public KeyVaultKeyResolver(Func<string, string, string, Task<string>> authenticationCallback)
        {
            _authenticationCallback = authenticationCallback ?? throw new ArgumentNullException(nameof(authenticationCallback));
        }

        /// <summary>
        /// The key of a key id such as https://myvault.vault.azure.net/keys/name[/version]; null
        /// when the vault has no such key (as Key Vault answers for a missing key).
        /// </summary>
        public Task<IKey> ResolveKeyAsync(string kid, CancellationToken token)
        {
            if (string.IsNullOrWhiteSpace(kid)) throw new ArgumentNullException(nameof(kid));
            if (!Uri.TryCreate(kid, UriKind.Absolute, out var uri))
                throw new ArgumentException("Invalid key identifier: " + kid, nameof(kid));

            var segments = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length < 2 || segments.Length > 3 || !segments[0].Equals("keys", StringComparison.OrdinalIgnoreCase)
                || segments.Any(s => s == "." || s == ".." || s.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
                throw new ArgumentException("Invalid key identifier: " + kid, nameof(kid));

            var folder = Path.Combine(StandInStore.Folder, "KeyVault", uri.Host, "keys", segments[1]);
            var file = Path.Combine(folder, segments.Length == 3 ? segments[2] : "current");
            if (!File.Exists(file))
                return Task.FromResult<IKey>(null);

            var material = Convert.FromBase64String(File.ReadAllText(file).Trim());
            return Task.FromResult<IKey>(new SymmetricKey(kid, material));
        }
    }
}
