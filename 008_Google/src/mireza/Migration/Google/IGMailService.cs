/*
 * Exposes a settable GData client Service and an integer timeout for Gmail access.
 */
using Google.GData.Client;

namespace mireza.Migration.Google
{
    public interface IGMailService
    {
        Service Service { get; set; }
        int Timeout { get; set; }
    }
}
