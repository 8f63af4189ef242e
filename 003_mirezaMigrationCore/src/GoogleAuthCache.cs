namespace mireza.Migration.Core
{
    using System;

    /// <summary>
    /// Cache for Google OAuth Token.
    /// </summary>
    public class GoogleAuthCache : InternalBase
    {
        /// <summary>
        /// Private field backing the <see cref="InputToken"/> property. 
        /// </summary>
        string inputToken = string.Empty;

        /// <summary>
        /// Private field backing the <see cref="ExportToken"/> property. 
        /// </summary>
        string exportToken = string.Empty;

        /// <summary>
        /// Private field backing the <see cref="InputTokenExpiry"/> property. 
        /// </summary>
        DateTime inputTokenExpiry = new DateTime(1970, 1, 1);

        /// <summary>
        /// Private field backing the <see cref="ExportTokenExpiry"/> property. 
        /// </summary>
        DateTime exportTokenExpiry = new DateTime(1970, 1, 1);

        /// <summary>
        /// OAuth2 Token used for the Input connector.
        /// </summary>
        [Common.AllowNull(true)]
        public string InputToken
        {
            get
            {
                return inputToken;
            }

            set
            {
                inputToken = value;
            }
        }

        /// <summary>
        /// OAuth2 token used for the Export connector.
        /// </summary>
        [Common.AllowNull(true)]
        public string ExportToken
        {
            get
            {
                return exportToken;
            }

            set
            {
                exportToken = value;
            }
        }

        /// <summary>
        /// Expiry for the OAuth2 token used by the Input connector.
        /// </summary>
        public DateTime InputTokenExpiry
        {
            get
            {
                return inputTokenExpiry;
            }

            set
            {
                inputTokenExpiry = value;
            }
        }

        /// <summary>
        /// Gets or sets the expiry defining when the current OAuth2 token issued for the export connector expires.
        /// After this date and time, new tokens need to be acquired.
        /// </summary>
        public DateTime ExportTokenExpiry
        {
            get
            {
                return exportTokenExpiry;
            }

            set
            {
                exportTokenExpiry = value;
            }
        }

        /// <summary>
        /// Every instance uses the empty GUID as its id, so there is one stored auth cache record
        /// per database and Load and Save always address that same row.
        /// </summary>
        public GoogleAuthCache(Configuration configuration)
            : base(configuration, "GoogleAuthCache")
        {
            this._id = Guid.Empty.ToString();
        }

        /// <summary>
        /// Opens the database accessor on first use for the current user, then fills this instance
        /// from the row keyed by the empty GUID; returns whatever the accessor reports for a found
        /// row.
        /// </summary>
        public virtual bool Load()
        {
            if (_dbAccess is null)
            {
                this.CreateDbAccessors(this.UserId);
            }

            return _dbAccess.Load(this, Guid.Empty.ToString());
        }

        /// <summary>
        /// Creates the accessor lazily in the same way as Load, so Save can be called on a fresh
        /// instance that was never loaded.
        /// </summary>
        public override bool Save()
        {
            if (_dbAccess is null)
            {
                this.CreateDbAccessors(this.UserId);
            }

            return _dbAccess.Save(this, true, null);
        }

        /// <summary>
        /// Does nothing until Load or Save has created the accessor, so calling Clear on a fresh
        /// instance leaves the store untouched.
        /// </summary>
        public void Clear()
        {
            if (this._dbAccess != null)
            {
                this._dbAccess.Clear();
            }
        }
    }
}
