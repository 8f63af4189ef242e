/*
 * Exposes a settable GData Service and an integer Timeout for mail access.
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
