/*
 * Property attribute holding an optional secret name that stays null when omitted, so readers must
 * supply their own default in that case.
 */
namespace PoweredBy.Domain.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class WriteOnlySecretAttribute : Attribute
    {
        private readonly string secretName;

        /// <summary>
        /// Allow to override the secret name.
        /// </summary>
        public WriteOnlySecretAttribute(string secretName = null)
        {
            this.secretName = secretName;
        }

        public string SecretName => this.secretName;
    }
}
