namespace mireza.Migration.Core.OAuth.Microsoft
{
    using mireza.Common;

    /// <summary>
    /// Parameters for user-permission Graph tokens that are refreshed from a stored refresh token.
    /// </summary>
    public class ObtainGraphAccessTokenParametersDelegated : ObtainGraphAccessTokenParametersBase
    {
        public string ClientSecret { get; set; }

        /// <summary>
        /// Is not used in token generation since we need to update it so that it reflects the refreshed token.
        /// </summary>
        public string RefreshToken { get; set; }

        public string BuildKey()
        {
            // RefreshToken is left out so the key stays the same after each refresh.
            string parametersKey = $"Scope={this.Scope}; Environment={this.Environment}; ClientId={this.ClientId}; ClientSecret={this.ClientSecret}; Tenant={this.Tenant}; Type={MicrosoftAccessTokenType.Graph}; Permission={AzureApplicationPermissionType.Delegated}";
            return StringUtil.SHA1(parametersKey);
        }
    }
}
