/*
 * Shared persistence base for the migration record types. Each instance carries a configuration, a
 * UserId, an Id and an IDbAccess that does the actual storage work. The accessor is either passed
 * in, built in the constructor when a user id is given, or built lazily from the current UserId by
 * Exists, Save, Load or Delete. The class also offers a reflection-based ToString and a helper
 * that strips a user suffix from Ids.
 */
using System;
using System.Reflection;
using System.Text;
using mireza.Common;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace mireza.Migration.Core
{
    public class InternalBase : IPersistable
    {
        /// <summary>Joins two account names (or an item and an account) in one item key.</summary>
        public const string AccountSeparator = "|";

        [NotNull]
        protected IDbAccess _dbAccess;

        [NotNull]
        [CreateIndex(true)]
        public virtual string UserId { get; set; }

        [NotNull]
        [PrimaryKey(true, false, false)]
        public virtual string Id { get; set; }

        [NotNull]
        protected Configuration _configuration;

        public InternalBase()
        {
        }

        /// <summary>
        /// With no userId, no accessor is built here. The first persistence call then builds one
        /// from whatever UserId holds at that moment.
        /// </summary>
        public InternalBase([NotNull] Configuration configuration, [CanBeNull] string userId, [CanBeNull] IDbAccess dbAccess = null)
        {
            _configuration = configuration;
            _dbAccess = dbAccess;

            if (userId != null)
            {
                UserId = userId;
                if (dbAccess == null)
                {
                    CreateDbAccessors(userId);
                }
            }
        }

        // ReSharper disable once ParameterOnlyUsedForPreconditionCheck.Global
        protected void CreateDbAccessors([NotNull] string userId)
        {
            // The accessor is created for the runtime type, so each subclass gets storage tied to
            // its own type, scoped to userId.
            _dbAccess = DbAccessFactory.Create(_configuration, GetType(), userId, true, false, false);
        }

        [NotNull]
        internal virtual string GetPropertyAsString([NotNull] string o)
        {
            var binding = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty;
            // Reads a public instance property by name through reflection. Null becomes an empty
            // string, byte arrays are decoded as UTF-8, and everything else is JSON-serialized, so
            // the string abc comes back quoted as "abc".
            var value = GetType().InvokeMember(o, binding, null, this, null);

            if (value == null)
            {
                return string.Empty;
            }

            if (value.GetType() == typeof(byte[]))
            {
                return Encoding.UTF8.GetString((byte[])value);
            }

            return JsonConvert.SerializeObject(value);
        }

        [NotNull]
        public override string ToString()
        {
            StringBuilder returnValue = new StringBuilder();
            var binding = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty;
            var properties = GetType().GetProperties(binding);

            foreach (var property in properties)
            {
                // Writes one "Name: value" line per public instance property, each appended
                // through AppendWindowsEndOfLine.
                returnValue.AppendWindowsEndOfLine(property.Name + ": " + this.GetPropertyAsString(property.Name));
            }

            return returnValue.ToString();
        }

        public virtual bool Exists()
        {
            if (_dbAccess == null)
            {
                this.CreateDbAccessors(this.UserId);
            }

            return this._dbAccess.Exists(this);
        }

        public virtual bool Save()
        {
            if (_dbAccess == null)
            {
                this.CreateDbAccessors(this.UserId);
            }

            // Calls the single-argument accessor Save, leaving any update behaviour to the
            // accessor's own default.
            return this._dbAccess.Save(this);
        }

        public virtual bool Save(bool allowUpdate)
        {
            if (_dbAccess == null)
            {
                this.CreateDbAccessors(this.UserId);
            }

            return this._dbAccess.Save(this, allowUpdate);
        }

        public virtual bool Load(string id)
        {
            if (_dbAccess == null)
            {
                this.CreateDbAccessors(this.UserId);
            }

            return this._dbAccess.Load(this, id);
        }

        public virtual void Delete(string id)
        {
            if (_dbAccess == null)
            {
                this.CreateDbAccessors(this.UserId);
            }

            this._dbAccess.Delete(id);
        }

        public virtual void SetConfiguration(Configuration configuration)
        {
            // Checks for null through ThrowIf before the stored configuration is replaced.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            _configuration = configuration;
        }

        public string GetMetadataId()
        {
            // Applies the static helper to this record's own UserId and Id.
            return GetMetadataId(UserId, Id);
        }

        public static string GetMetadataId(string userId, string id)
        {
            // Removes every occurrence of "." followed by userId; for example, id "abc.u1" with
            // userId "u1" gives "abc". A null id returns null. A null userId makes the pattern
            // just ".", so every dot is removed from the id.
            if (id?.Contains("." + userId) == true)
            {
                return id.Replace("." + userId, string.Empty);
            }
            else
            {
                return id;
            }
        }
    }
}
