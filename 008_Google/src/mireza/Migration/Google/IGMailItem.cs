/*
 * Contract pairing a GData Atom entry with a settable string identifier.
 */
using Google.GData.Client;

namespace mireza.Migration.Google
{    
    internal interface IGMailItem
    {
        AbstractEntry Entry { get; set; }
        string Guid { get; set; }
    }
}
