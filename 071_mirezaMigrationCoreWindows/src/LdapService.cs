using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;

namespace mireza.Migration.Core.Windows
{
    public class LdapService
    {
        private string _serverAddress;
        private int _serverPort;
        private bool _useSSL;

        public LdapService()
        {
        }

        public void SetConnectionDetails(string address, int port, bool useSSL)
        {
            _serverAddress = address;
            _serverPort = port;
            _useSSL = useSSL;
        }

        public void TestConection(string userName, string password, string queryFilter)
        {
            AuthenticationTypes at = AuthenticationTypes.None;
            if (_useSSL)
            {
                // Encryption has the same flag value as SecureSocketsLayer, so SSL is requested on
                // the bind.
                at = AuthenticationTypes.Encryption;
            }
            var de = new DirectoryEntry($"LDAP://{_serverAddress}:{_serverPort}", userName, password, at);
                SearchResult result;
                var ds = new DirectorySearcher(queryFilter) { SearchRoot = de };
                // DirectoryEntry binds lazily, so FindOne is where connection and credential
                // failures are thrown.
                result = ds.FindOne();
            de.Dispose();

        }

        public string[] GetMailUserNames(string userName, string password, string queryFilter, string attributeName)
        {
            string userNames;
            ResultPropertyValueCollection attr;
            var glists = new List<string>();
            AuthenticationTypes at = AuthenticationTypes.None;
            if (_useSSL)
            {
                at = AuthenticationTypes.Encryption;
            }
            var de = new DirectoryEntry($"LDAP://{_serverAddress}:{_serverPort}", userName, password, at);
            DirectorySearcher ds = new DirectorySearcher(queryFilter);
            ds.SearchRoot = de;
            ds.SearchScope = SearchScope.Subtree;
            userNames = string.Empty;
            using (SearchResultCollection results = ds.FindAll())
            foreach (SearchResult res in results)

            {
                attr = res.Properties[attributeName];
                if (attr != null && attr.Count > 0)

                {
                    userNames = (string)attr[0];
                    var atIndex = userNames.IndexOf("@");
                    if (atIndex > -1)
                        userNames = userNames.Substring(0, atIndex);
                    glists.Add(userNames);
                }
            }

            de.Dispose();

            return glists.ToArray();
        }
    }
}
