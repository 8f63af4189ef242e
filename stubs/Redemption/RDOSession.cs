// Stand-in for the Redemption library's RDO session (a COM library over Outlook's MAPI, which
// can't run here). Logon opens the default profile that the ProfMan stand-in keeps in
// profman/profiles.json under the stand-in data folder; the current user is that profile's
// account address.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIns;

namespace Redemption
{
    public class RDOSession
    {
        private const int PR_PROVIDER_DISPLAY_W = 0x3D16001F;

        public RDOAddressEntry CurrentUser { get; private set; }

        public void Logon()
        {
            var profiles = StandInStore.Load<List<JObject>>("profman/profiles.json");
            var profile = profiles.FirstOrDefault(p => (bool?)p["Default"] == true)
                ?? throw new InvalidOperationException("There is no default profile to log on to");
            var address = (string)profile["GlobalSection"]?[PR_PROVIDER_DISPLAY_W.ToString()];
            CurrentUser = new RDOAddressEntry(address);
        }

        public void Logoff()
        {
            CurrentUser = null;
        }
    }

    public class RDOAddressEntry
    {
        internal RDOAddressEntry(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }
}
