namespace mireza.Migration.Core
{
    using System;

    using mireza.Common;
    using mireza.Migration.Core.Enums;

    /// <summary>
    /// Provides email handling for Google Apps Migration Import/Export
    /// </summary>
    public class GoogleAddressUtil
    {
        /// <summary>
        /// Formats email based on import/export settings
        /// </summary>
        /// <param name="user">Either the original or created email address</param>
        /// <param name="config">The current configuration</param>
        /// <param name="export">True if getting Google export address</param>
        /// <returns>The export or import GMail address</returns>
        public static string GetEmail(string user, Configuration config, bool export)
        {
            return GetEmail(user, config, export ? Direction.Export : Direction.Import);
        }

        /// <summary>
        /// Formats email based on import/export settings
        /// </summary>
        /// <param name="user">Either the original or created email address</param>
        /// <param name="config">The current configuration</param>
        /// <param name="direction">Import or export direction</param>
        /// <returns>The export or import GMail address</returns>
        public static string GetEmail(string user, Configuration config, Direction direction)
        {
            // Import addresses use the GMail domain, and export addresses use the Google export
            // domain.
            switch (direction)
            {
                case Direction.Import:
                    return EmailAddressUtil.GetEmail(user, config.GMailDomain);

                case Direction.Export:
                    return EmailAddressUtil.GetEmail(user, config.GoogleExportDomain);

                default:
                    // This throws for any Direction value other than Import and Export.
                    throw new ArgumentOutOfRangeException("direction");
            }
        }

        /// <summary>
        /// Formats email based on import/export settings
        /// </summary>
        /// <param name="user">User configuration</param>
        /// <param name="config">The current configuration</param>
        /// <param name="direction">Import or export direction</param>
        /// <returns>The export or import GMail address</returns>
        public static string GetEmail(UserConfiguration user, Configuration config, Direction direction)
        {
            // Import uses the user's ImportName and export uses the ExportName, each with its
            // matching domain.
            switch (direction)
            {
                case Direction.Import:
                    return GoogleAddressUtil.GetEmail(user.ImportName, config, direction);
                        
                case Direction.Export:
                    return GoogleAddressUtil.GetEmail(user.ExportName, config, direction);

                default:
                    throw new ArgumentOutOfRangeException("direction");
            }
        }

        /// <summary>Strips GMail 'dasher domain' from user.</summary>
        /// <param name="user">String by reference to be handled</param>
        /// <returns>Strip success</returns>
        public static bool TryStripTestDomain(ref string user)
        {
            if (!StringUtil.IsValidEmail(user))
            { 
                return false;
            }

            if (StringUtil.TryReplaceEndString(ref user, "@dasherdomain.com", string.Empty, false))
            {
                return true;
            }

            return false;
        }
    }
}
