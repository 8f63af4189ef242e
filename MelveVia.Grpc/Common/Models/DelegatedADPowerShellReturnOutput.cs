namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// What the start of the delegated Azure AD application script returns to the portal: the run's
    /// id (or the failure message), and whether the failure came from an access token that is no
    /// longer valid, so the browser asks for a new one.
    /// </summary>
    public class DelegatedADPowerShellReturnOutput : PowerShellReturnOutput
    {
        public bool AccessTokenIsInvalid { get; set; }
    }
}
