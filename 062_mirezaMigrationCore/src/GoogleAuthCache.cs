/*
 * Holds one record of input and export tokens with their expiry times, stored through the base
 * class's database accessor. The constructor fixes Id to the empty-GUID string, and Load reads
 * that same key, so every instance maps to one shared record. Load and Save create the accessor
 * from UserId on first use. Clear acts only once one of them has created it and does nothing
 * before.
 */
using mireza.Common;
using System;

namespace mireza.Migration.Core
{
    public class GoogleAuthCache : InternalBase
    {
        private string inputToken;
        private string exportToken;
        /// <summary>
        /// Expiry starts at a fixed past date, so an expiry that was never set already lies in the
        /// past.
        /// </summary>
        private DateTime inputTokenExpiry = new DateTime(1970, 01, 01);
        private DateTime exportTokenExpiry = new DateTime(1970, 01, 01);

        public GoogleAuthCache(Configuration configuration)
             : base(configuration, "GoogleAuthCache", null)
        {
            var id = Guid.Empty;
            Id = id.ToString();
        }

        [AllowNull(true)]
        public string InputToken
        {
            get { return inputToken; }
            set { this.inputToken = value; }
        }

        [AllowNull(true)]
        public string ExportToken
        {
            get { return exportToken; }
            set { this.exportToken = value; }
        }

        public DateTime InputTokenExpiry
        {
            get { return inputTokenExpiry; }
            set { this.inputTokenExpiry = value; }
        }

        public DateTime ExportTokenExpiry
        {
            get { return exportTokenExpiry; }
            set { this.exportTokenExpiry = value; }
        }

        public virtual bool Load()
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }

            return _dbAccess.Load(this, Guid.Empty.ToString());
        }

        public override bool Save()
        {
            if (_dbAccess == null)
            {
                CreateDbAccessors(UserId);
            }

            return _dbAccess.Save(this, true);
        }

        public void Clear()
        {
            if (_dbAccess != null)
            {
                _dbAccess.Clear();
            }
        }
    }
}
