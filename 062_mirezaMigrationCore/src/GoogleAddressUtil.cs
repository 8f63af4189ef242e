using mireza.Common;
using mireza.Migration.Core.Enums;
using System;

namespace mireza.Migration.Core
{

  /// <summary>
  /// Handles formatting Google Export Account Identifiers
  /// </summary>
  public class GoogleAddressUtil
  {
    /// <summary>
    /// Given an account name for export/import ensure that it is appropriately formatted.
    /// </summary>
    /// <param name="user">Username or email address</param>
    /// <param name="config">Configuration file</param>
    /// <param name="export">Is this an export request [True/False]</param>
    /// <returns></returns>
    public static string GetEmail(string user, Configuration config, bool export) => GetEmail(user, config, export ? Direction.Export : Direction.Import);


    /// <summary>
    /// Given an account name for export/import ensure that it is appropriately formatted.
    /// </summary>
    /// <param name="user">Username or email address</param>
    /// <param name="config">Configuration file</param>
    /// <param name="direction">Export or import</param>
    /// <returns></returns>
    public static string GetEmail(string user, Configuration config, Direction direction)
    {
      // Import addresses use GMailDomain and export addresses use GoogleExportDomain.
      switch (direction)
      {
        case Direction.Import:
          return EmailAddressUtil.GetEmail(user, config.GMailDomain);
        case Direction.Export:
          return EmailAddressUtil.GetEmail(user, config.GoogleExportDomain);
        default:
          throw new ArgumentOutOfRangeException(nameof(direction));
      }
    }

    /// <summary>
    /// Given an account name for export/import ensure that it is appropriately formatted.
    /// </summary>
    /// <param name="user">Username or email address</param>
    /// <param name="config">Configuration file</param>
    /// <param name="direction">Export or import</param>
    /// <returns></returns>
    public static string GetEmail(UserConfiguration user, Configuration config, Direction direction)
    {
      switch (direction)
      {
        case Direction.Import:
          // Chooses ImportName or ExportName to match the direction before the domain is applied.
          return GetEmail(user.ImportName, config, direction);
        case Direction.Export:
          return GetEmail(user.ExportName, config, direction);
        default:
          throw new ArgumentOutOfRangeException(nameof(direction));
      }
    }

    /// <summary>
    /// Change the user@domain.com to user(a)domain.com
    /// </summary>
    /// <param name="email">Email address ot encode</param>
    /// <returns></returns>
    public static string EncodeAtSymbol(string email) => email.Replace("@", "(a)");

    /// <summary>
    /// Attempt to locate and remove a test domain suffix.
    /// For instance, user.userName+import_from_machine will return userName only
    /// If content is returned, then it's been changed.
    /// </summary>
    /// <value>String content to retrieve value without test domain; otherwise</value>
    public static bool TryStripTestDomain(ref string user)
    {
      // Input that is not a valid email is left unchanged and false is returned.
      if (!StringUtil.IsValidEmail(user))
        return false;

      // Removes a trailing test-domain suffix followed by "machine". On success user is changed
      // through ref and true is returned; otherwise user is unchanged.
      if (StringUtil.TryReplaceEndString(ref user, $"{CmtConstants.TEST_MIGRATION_DOMAIN_SUFFIX}machine", "", false))
        return true;

      return false;
    }
  }
}
