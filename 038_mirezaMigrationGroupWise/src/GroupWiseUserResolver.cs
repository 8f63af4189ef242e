/*
 * Maps a GroupWise user address to the migrated user's import email address, looking the user up
 * first in the configuration and then in UserCache.
 */
using System;
using mireza.Common;
using mireza.Migration.Core;
using NLog;

namespace mireza.Migration.GroupWise
{
    public class GroupWiseUserResolver
    {
#pragma warning disable S3010 // Static fields should not be updated in constructors
        private static Logger _logger = LogManager.GetLogger("GroupWiseUserResolver");
#pragma warning restore S3010 // Static fields should not be updated in constructors

        /// <summary>
        /// Returns true and sets resolvedAddress only when a user is found. On a null or empty
        /// address, no match, or any exception it logs as needed, returns false, and leaves
        /// resolvedAddress as the caller passed it.
        /// </summary>
        public static bool GetDelegate(Core.Configuration configuration, string address, ref string resolvedAddress)
        {
            try
            {
                var found = false;
                if (!string.IsNullOrEmpty(address))
                {
                    UserConfiguration userConfiguration = null;
                    // A valid email address is looked up by the part from GetEmailNamePart; any
                    // other string is looked up as given.
                    if (address.IsValidEmail())
                        userConfiguration = LocateUserConfiguration(configuration, address.GetEmailNamePart());
                    else
                        userConfiguration = LocateUserConfiguration(configuration,
                            address);

                    if (userConfiguration != null)
                    {
                        found = true;
                        // Combines the found user's ImportName with the configured ImportDomain
                        // through EmailAddressUtil.GetEmail.
                        resolvedAddress = EmailAddressUtil.GetEmail(userConfiguration.ImportName,
                            configuration.ImportDomain);
                    }
                }

                return found;
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "[System] Error resolving GroupWise user: {ExMessage}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The configuration's lookup wins, and UserCache is asked only when that returns null.
        /// Null comes back when neither source knows the address.
        /// </summary>
        private static UserConfiguration LocateUserConfiguration(Core.Configuration configuration, string address)
        {
            var userConfiguration =
                configuration.LocateUserFromObjectRef(address, false);
            if (userConfiguration == null)
                userConfiguration =
                    UserCache.LocateUserFromObjectRef(address, false);

            return userConfiguration;
        }
    }
}
