// Stand-in for the CredentialManagement library (a wrapper of the Windows credential store, which
// can't run here). Saved credentials are kept in credentials/credentials.json under the stand-in
// data folder, one per target.
using System.Collections.Generic;
using StandIns;

namespace CredentialManagement
{
    public enum CredentialType
    {
        Generic = 1,
        DomainPassword = 2
    }

    public enum PersistanceType
    {
        Session = 1,
        LocalComputer = 2,
        Enterprise = 3
    }

    public class Credential
    {
        private const string StoreName = "credentials/credentials.json";

        public string Target { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public CredentialType Type { get; set; }
        public PersistanceType PersistanceType { get; set; }

        /// <summary>Writes the credential under its target, replacing one saved before.</summary>
        public bool Save()
        {
            var store = StandInStore.Load<Dictionary<string, Credential>>(StoreName);
            store[Target] = this;
            StandInStore.Save(StoreName, store);
            return true;
        }
    }
}
