namespace mireza.Migration.Core.OAuth.Microsoft
{
    using Newtonsoft.Json;
    using System;

    /// <summary>
    /// Fields shared by app and delegated Graph token requests.
    /// </summary>
    public abstract class ObtainGraphAccessTokenParametersBase
    {
        public string Scope { get; set; }

        public string ClientId { get; set; }

        public string Tenant { get; set; }

        public AzureEnvironment Environment { get; set; }

        public override string ToString()
        {
            // Serializes every public property, including secrets on subclasses.
            return JsonConvert.SerializeObject(this);
        }
    }
}
