namespace mireza.Migration.Zimbra
{
    /// <summary>
    /// Which token a SOAP request carries: the account's own, the admin's, or none (the
    /// authentication request itself).
    /// </summary>
    internal enum TokenKind
    {
        Account,
        Admin,
        AuthRequest
    }
}
