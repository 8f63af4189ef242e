/*
 * Caches a Google access token and its expiry per user and scope. The id joins email and scope, so
 * each scope gets its own entry. The base receives the same name string as BoxOAuthCache.
 */
using System;

namespace mireza.Migration.Core
{
    public class CachedGoogleToken : InternalBase

    { 

        public CachedGoogleToken(Configuration configuration, string userEmail, string scope) : base(configuration, nameof(BoxOAuthCache))
        {
            _id = userEmail + scope;
        }

        #region Public members

        public string Token { get; set; }

        public DateTime Expiry { get; set; }

        #endregion

        #region Public methods

        public override bool Save()
        {
            return base.Save(true);
        }

        #endregion
    }
}
