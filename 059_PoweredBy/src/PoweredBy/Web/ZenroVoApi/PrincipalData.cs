namespace PoweredBy.Web.ZenroVoApi
{
    using System;
    using System.Security.Principal;

    /// <summary>
    /// Custom principal.
    /// </summary>
    public class PrincipalData : IPrincipal
    {
        /// <summary>Claim carrying the customer id; AuthenticatorAccessToken reads it as ClaimTypes.Sid.</summary>
        public const string CLAIM_TYPE_PROJECT = System.Security.Claims.ClaimTypes.Sid;

        /// <summary>Claim carrying the user id; AuthenticatorAccessToken reads it as "SessionId".</summary>
        public const string CLAIM_TYPE_USERID = "SessionId";

        /// <summary>
        /// Not checked for null, so Identity can return null.
        /// </summary>
        private UserIdentity userIdentity;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="userIdentity">User identity object. Contains all information needed for identifying user.</param>
        public PrincipalData(UserIdentity userIdentity)
        {
            this.userIdentity = userIdentity;
        }

        /// <summary>
        /// Gets the identity of the current principal.
        /// </summary>
        public IIdentity Identity => this.userIdentity;

        /// <summary>
        /// Role checks are not supported by this principal.
        /// </summary>
        /// <param name="role">The role name.</param>
        public bool IsInRole(string role)
        {
            // Any role check fails with an exception rather than returning false, so this
            // principal cannot be used with role-based authorization.
            throw new NotSupportedException();
        }
    }
}
