using Newtonsoft.Json.Serialization;
using System;
using System.Reflection;

namespace PoweredBy.Web.SignalR
{
    /// <summary>
    /// Contract Resolver used by SignalR Hub to send data back to the client, this is necessary in order to manage fields camelcase but the resolver will treat them as lower case
    /// </summary>
    public class SignalRContractResolver : IContractResolver
    {
        private readonly Assembly _assembly;
        private readonly IContractResolver _camelCaseContractResolver;
        private readonly IContractResolver _defaultContractSerializer;

        #region Constructors

        /// <summary>
        /// SignalR's own protocol types keep their default property names while application
        /// payloads are camel-cased.
        /// </summary>
        public SignalRContractResolver()
        {
            _defaultContractSerializer = new DefaultContractResolver();
            _camelCaseContractResolver = new CamelCasePropertyNamesContractResolver();
            _assembly = typeof(Microsoft.AspNet.SignalR.Infrastructure.Connection).Assembly;
        }

        #endregion

        #region Implementation of IContractResolver

        /// <summary>
        /// Resolves the contract for a given type.
        /// </summary>
        /// <param name="type">The type to return a contract for.</param>
        /// <returns>
        /// The contract for a given type.
        /// </returns>
        public JsonContract ResolveContract(Type type)
        {
            // Decided by assembly rather than by type, so every type defined in the SignalR
            // assembly skips camel-casing.
            if (type.Assembly.Equals(_assembly))
            {
                return _defaultContractSerializer.ResolveContract(type);
            }

            // Everything outside the SignalR assembly, including MigrationStateInfo, goes through
            // the camel-case resolver.
            return _camelCaseContractResolver.ResolveContract(type);
        }

        #endregion

    }
}
