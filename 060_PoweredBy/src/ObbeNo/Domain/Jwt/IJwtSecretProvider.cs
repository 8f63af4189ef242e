namespace PoweredBy.Domain.Jwt
{
    /// <summary>
    /// The signing secret, issuer, audience and key id for the platform's JWTs; Invalidate drops
    /// what is held so the next call reads it again.
    /// </summary>
    public interface IJwtSecretProvider
    {
        byte[] GetSecretKey();

        string GetIssuer();

        string GetAudience();

        string GetKeyId();

        void Invalidate();
    }
}
