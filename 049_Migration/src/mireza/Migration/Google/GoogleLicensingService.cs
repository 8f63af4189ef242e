/*
 * Reads and assigns Google license assignments for one domain through a Licensing API client built
 * by GoogleServiceFactory for the given user and direction. The paged listing of licensed users
 * goes through the retrying ExecuteWithRetry. The single-user check and the assignment call
 * Execute directly and turn exceptions into a false result.
 */
using mireza.Common;
using Google.Apis.Licensing.v1;
using Google.Apis.Requests;
using Google.Apis.Services;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace mireza.Migration.Google
{
  public partial class GoogleLicensingService : ServiceBase
  {
    private readonly LicensingService service;
    private readonly string _domain;
    private readonly string _userEmail;

    private static Logger logger = LogManager.GetLogger("GoogleLicensingService");

    public GoogleLicensingService(Core.Configuration configuration, string domain, string userEmail, bool export) : base(configuration)
    {
      _domain = domain;
      _userEmail = userEmail;

      GoogleServiceFactory factory = new GoogleServiceFactory(_configuration);

      service = factory.Licensing(userEmail, export);
    }

    private static readonly object locker = new object();


    public List<string> GetVaultLicensedUserList()
    {
      return GetVaultLicensedUserList(CancellationToken.None);
    }

    public List<string> GetVaultLicensedUserList(CancellationToken token)
    {
      logger.Debug("Getting Vault Licensed User Accounts | Domain: {0} | Product: {1}", _domain, _productId);

      var request = service.LicenseAssignments.ListForProduct(_productId, _domain);

      //maximum number of results
      request.MaxResults = 500;

      // Holds name parts rather than full addresses. Each UserId is reduced with GetEmailNamePart
      // and lowercased.
      List<string> groupMemberList = new List<string>();

      do
      {
        if (token.IsCancellationRequested)
        {
          // Cancellation is checked before each page request, so a cancelled run returns the users
          // gathered so far instead of throwing.
          return groupMemberList;
        }


        // A null page, which the retry wrapper returns for non-retryable errors, ends the loop
        // below with a partial list.
        var users = request.ExecuteWithRetry(_configuration);

        if (users != null)
        {
          request.PageToken = users.NextPageToken;
          if (users.Items != null && users.Items.Any())
          {
            foreach (var userObj in users.Items)
            {
              if (userObj != null && !string.IsNullOrEmpty(userObj.UserId))
              {
                groupMemberList.Add(StringUtil.GetEmailNamePart(userObj.UserId).ToLowerInvariant());
              }
            }
          }
        }
        else
        {
          request.PageToken = null;
        }

      } while (!string.IsNullOrEmpty(request.PageToken));

      return groupMemberList;
    }

    public bool HasLicense(string productId, string skuId, string email)
    {
      try
      {
        // Any exception, including network or permission errors, is read as "no license", because
        // the method cannot tell them apart from a missing assignment.
        var product = service.LicenseAssignments.Get(productId, skuId, email).Execute();

        return true;
      }
      catch (Exception ex)
      {
        logger.Warn(ex, "Access Check - does not have license");
        return false;
      }
    }

    public bool SetLicense(string productId, string skuId, string email)
    {
      try
      {
        logger.Trace("Setting License for user {0} | Product: {1} | SKU: {2}", email, productId, skuId);

        var assign = new global::Google.Apis.Licensing.v1.Data.LicenseAssignmentInsert() { UserId = email };

        // This call bypasses ExecuteWithRetry, so a transient failure is returned as false after
        // one attempt.
        var product = service.LicenseAssignments.Insert(assign, productId, skuId).Execute();

        logger.Trace("Setting License - DONE for user {0} | Product: {1} | SKU: {2}", email, productId, skuId);

        return true;
      }
      catch (Exception ex)
      {
        // A user who already holds the product and SKU counts as success, which makes repeated
        // assignment harmless.
        if (ex.Message.Contains("already has a license for Product and SKU combination"))
        {
          return true;
        }

        logger.Error(ex, "Set License - Error");

        return false;
      }
    }
  }
}
