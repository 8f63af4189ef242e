/*
 * Works on public instance string properties marked with WriteOnlySecretAttribute. MaskSecrets
 * clears them before a model is sent out and reports which ones held a value. RestoreUnsetSecrets
 * then fills the blank properties of an incoming model from the stored copy, unless the caller
 * asked for them to be reset. MapSecretNames translates such property names between two model
 * types that share the attribute's secret names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using mireza.Common;
using PoweredBy.Domain.Attributes;

namespace PoweredBy.Domain.Utils
{
    public static class WriteOnlySecretHelper
    {
        /// <summary>
        /// Every marked property is set to null, including blank ones, but only names whose values
        /// were not empty or whitespace are returned. Property validation is lazy, so an invalid
        /// property found later throws after earlier ones have already been nulled.
        /// </summary>
        public static IReadOnlyList<string> MaskSecrets(object model)
        {
            ThrowIf.Argument.IsNull(model, nameof(model));

            var maskedSecrets = new List<string>();

            foreach (var property in GetWriteOnlySecretProperties(model.GetType()))
            {
                if (!string.IsNullOrWhiteSpace((string)property.GetValue(model)))
                {
                    maskedSecrets.Add(property.Name);
                }

                property.SetValue(model, null);
            }

            return maskedSecrets;
        }

        /// <summary>
        /// Applies these rules to each property in order: a name in resetSecrets (compared
        /// case-insensitively) becomes "", a non-blank value is kept, a blank value takes a
        /// non-blank stored value, and a whitespace-only value with nothing stored becomes "". A
        /// null value with nothing stored stays null.
        /// </summary>
        public static void RestoreUnsetSecrets(
            object model,
            object storedModel,
            IReadOnlyCollection<string> resetSecrets = null)
        {
            ThrowIf.Argument.IsNull(model, nameof(model));
            ThrowIf.Argument.IsNull(storedModel, nameof(storedModel));

            // The exact runtime types must be equal, so a derived model instance does not match a
            // stored base-type instance.
            if (model.GetType() != storedModel.GetType())
            {
                throw new ArgumentException(
                    $"Value of {nameof(storedModel)}: model of type {model.GetType().Name} does not match stored model of type {storedModel.GetType().Name}.",
                    nameof(storedModel));
            }

            foreach (var property in GetWriteOnlySecretProperties(model.GetType()))
            {
                if (resetSecrets != null && resetSecrets.Contains(property.Name, StringComparer.OrdinalIgnoreCase))
                {
                    property.SetValue(model, string.Empty);
                    continue;
                }

                var currentValue = (string)property.GetValue(model);

                if (!string.IsNullOrWhiteSpace(currentValue))
                {
                    continue;
                }

                var storedValue = (string)property.GetValue(storedModel);

                if (!string.IsNullOrWhiteSpace(storedValue))
                {
                    property.SetValue(model, storedValue);
                    continue;
                }

                if (!string.IsNullOrEmpty(currentValue))
                {
                    property.SetValue(model, string.Empty);
                }
            }
        }

        /// <summary>
        /// Links the two types by secret name. For example, source property "ApiKey" with
        /// SecretName "token" and target property "AccessToken" with SecretName "Token" map
        /// "apikey" to "AccessToken". Names with no link are dropped, and duplicate keys that
        /// differ only in case make ToDictionary throw.
        /// </summary>
        public static IReadOnlyList<string> MapSecretNames(
            Type sourceType,
            Type targetType,
            IReadOnlyCollection<string> secretNames)
        {
            ThrowIf.Argument.IsNull(sourceType, nameof(sourceType));
            ThrowIf.Argument.IsNull(targetType, nameof(targetType));

            if (secretNames == null || secretNames.Count == 0)
            {
                return Array.Empty<string>();
            }

            var sourceProperties = GetWriteOnlySecretProperties(sourceType)
                .ToDictionary(
                    x => x.Name,
                    GetSecretName,
                    StringComparer.OrdinalIgnoreCase);

            var targetProperties = GetWriteOnlySecretProperties(targetType)
                .ToDictionary(
                    GetSecretName,
                    x => x.Name,
                    StringComparer.OrdinalIgnoreCase);

            var mappedSecretNames = new List<string>();

            foreach (var secretName in secretNames)
            {
                if (sourceProperties.TryGetValue(secretName, out var sourcePropertyName) &&
                    targetProperties.TryGetValue(sourcePropertyName, out var targetPropertyName))
                {
                    mappedSecretNames.Add(targetPropertyName);
                }
            }

            return mappedSecretNames;
        }

        /// <summary>
        /// Uses the attribute's SecretName, and falls back to the property name when SecretName is
        /// null.
        /// </summary>
        private static string GetSecretName(PropertyInfo property)
        {
            return property
                       .GetCustomAttribute<WriteOnlySecretAttribute>()?
                       .SecretName
                   ?? property.Name;
        }

        /// <summary>
        /// This is a lazy iterator, so its checks throw only while a caller enumerates it. Both
        /// public properties declared on the type and inherited ones are included.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetWriteOnlySecretProperties(Type type)
        {
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetCustomAttribute<WriteOnlySecretAttribute>() == null)
                {
                    continue;
                }

                if (property.PropertyType != typeof(string))
                {
                    throw new InvalidOperationException(
                        $"{nameof(WriteOnlySecretAttribute)} can only be applied to string properties. {type.Name}.{property.Name} is {property.PropertyType.Name}.");
                }

                if (!property.CanRead || !property.CanWrite)
                {
                    throw new InvalidOperationException(
                        $"{nameof(WriteOnlySecretAttribute)} requires readable and writable properties. {type.Name}.{property.Name} is invalid");
                }

                yield return property;
            }
        }
    }
}
