/*
 * Resolves a GroupWise delegate address to an address in the import domain. It finds the matching
 * user configuration, searching the configuration first and the user cache second, and builds the
 * result from that user's ImportName and the configured ImportDomain. Any exception is logged and
 * reported as false instead of being thrown.
 */
using System;
using mireza.Common;
using mireza.Migration.Core;
using NLog;

namespace mireza.Migration.GroupWise
{
    public class GroupWiseUserResolver
    {
        public static bool GetDelegate(Core.Configuration configuration, string address, ref string resolvedAddress)
        {
            try
            {
                bool resolved = false;
                if (!string.IsNullOrEmpty(address))
                {
                    UserConfiguration user = null;

                    // For a valid email address only the part returned by
                    // StringUtil.GetEmailNamePart is looked up. Any other non-empty string is
                    // looked up as given.
                    if (StringUtil.IsValidEmail((address)))
                    {
                        user = LocateUserConfiguration(configuration, StringUtil.GetEmailNamePart(address));
                    }
                    else
                    {
                        user = LocateUserConfiguration(configuration, address);
                    }

                    if (user != null)
                    {
                        resolved = true;
                        // resolvedAddress is written only here. On a false return it keeps
                        // whatever value the caller passed in.
                        resolvedAddress = EmailAddressUtil.GetEmail(user.ImportName, configuration.ImportDomain);
                    }
                }
                // An empty or null address, or a user found in neither place, returns false
                // without logging.
                return resolved;
            }   
            catch (Exception ex)
            {
                _logger.Warn(ex, "[System] Error resolving GroupWise user: " + ex.Message);
                return false;
            }
        }

        private static UserConfiguration LocateUserConfiguration(Configuration configuration, string address)
        {
            // The configuration's lookup comes first, and the user cache is consulted only when it
            // finds nothing.
            var user = configuration.LocateUserFromObjectRef(address);
            if (user == null)
            {
                user = UserCache.LocateUserFromObjectRef(address);
            }
            return user;
        }

        static Logger _logger = LogManager.GetLogger("GroupWiseUserResolver");
    }
}
