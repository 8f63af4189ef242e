using mireza.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Text;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Internal base object
    /// </summary>
    public class InternalBase : IPersistable
    {
        protected IDbAccess _dbAccess;

        protected string _id;
        protected string _userId;
        protected Configuration _configuration;

        public InternalBase()
        { }

        public InternalBase(Configuration configuration, string userId)
        {
            _configuration = configuration;
            // With a null userId neither UserId nor the storage accessor is set; the accessor is
            // created later on first use, from whatever UserId holds then.
            if (userId != null)
            {
                UserId = userId;
                CreateDbAccessors(userId);
            }
        }

        /// <summary>
        /// Return the user id
        /// </summary>
        [CreateIndex(true)]
        public virtual string UserId
        {
            get => _userId;
            set => _userId = value;
        }

        /// <summary>
        /// Return the Id
        /// </summary>
        [PrimaryKey(true, false)]
        public virtual string Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Create storage factories
        /// </summary>
        /// <param name="userId"></param>
        protected void CreateDbAccessors(string userId)
        {
            // The accessor is bound to the runtime type, so every subclass works against its own
            // storage for that user.
            _dbAccess = DbAccessFactory.Create(_configuration, GetType(), userId, true, false);
        }

        internal virtual string GetPropertyValueAsString(string propertyName)
        {
            // Reads the property through reflection by name; a property name that does not exist
            // or is not public throws.
            object value = GetType().InvokeMember(propertyName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, this, null);
            if (value == null)
            {
                return string.Empty;
            }
            else if (value.GetType() == typeof(byte[]))
            {
                // Byte arrays are decoded as UTF-8 text rather than serialized to JSON, where they
                // would appear as base64.
                return Encoding.UTF8.GetString((byte[])value);
            }
            // Every other value is written as JSON, so a plain string comes out wrapped in quotes.
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            foreach (var prop in GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty))
            {
                result.AppendLine($"{prop.Name}={GetPropertyValueAsString(prop.Name)}");
            }

            return result.ToString();
        }

        /// <summary>
        /// Check if this object exists in storage
        /// </summary>
        /// <returns></returns>
        public virtual bool Exists()
        {
            // Objects built with the parameterless constructor have no accessor yet, so one is
            // created on first use from the current UserId.
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }
            return _dbAccess.Exists(this);
        }

        /// <summary>
        /// Save to database accessor
        /// </summary>
        public virtual bool Save()
        {
            if (_dbAccess == null)
            {
                // UserId must already be set here, because the accessor is created from it.
                CreateDbAccessors(UserId); // UserId set in constructor by case of DBAccessFactory
            }
            return _dbAccess.Save(this);
        }

        public virtual bool Save(bool allowUpdate)
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId); // UserId set in constructor by case of DBAccessFactory
            }
            return _dbAccess.Save(this, allowUpdate);
        }

        /// <summary>
        /// Load from database accessor
        /// </summary>
        public virtual bool Load(string id)
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId); // UserId set in constructor by case of DBAccessFactory
            }
            return _dbAccess.Load(this, id);
        }

        public virtual void Delete(string id)
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId); // UserId set in constructor by case of DBAccessFactory
            }
            _dbAccess.Delete(id);
        }
    }
}
