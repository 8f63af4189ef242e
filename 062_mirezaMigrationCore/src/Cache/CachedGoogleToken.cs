/*
 * Google token cache row, stored through InternalBase under the same database file-name constant
 * as BoxOAuthCache.
 */
using mireza.Common;
using mireza.Migration.Core.Enums;
using System;

namespace mireza.Migration.Core.Cache
{
    public class CachedGoogleToken : InternalBase
    {
        private string token;
        private DateTime expiry;

        public CachedGoogleToken(Configuration configuration, string userEmail, string scope, Direction direction) :
            base(configuration, FileNames.OAUTH_COACH_INTERNAL_DB_V2_NAME)
        {
            // The id joins email, scope and the direction's enum name with no separator, so each
            // scope and direction pair gets its own row per user.
            Id = userEmail + scope + direction.ToString();
        }

        public string Token { get { return token; } set { token = value; } }
        public DateTime Expiry { get { return expiry; } set { expiry = value; } }

        public override bool Save()
        {
            return base.Save(true);
        }
    }
}
