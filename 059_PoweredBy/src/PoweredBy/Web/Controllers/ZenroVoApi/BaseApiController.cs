/*
 * Base for API controllers that need shared dependencies, the caller's identity, license
 * enforcement and project domain lookup. CheckLicense loads the project's license info and then
 * asks the license manager to validate the key for a domain and a source and destination platform.
 * Any result other than Valid becomes a 400 problem, and unexpected failures are logged and turned
 * into a 500. GetProjectDomainName prefers a domain stored on the project's destination connection
 * over the caller-supplied one.
 */
using NLog;
using PoweredBy.Domain.License;
using PoweredBy.Web.ZenroVoApi;
using System;
using System.Web.Http;

using PoweredBy.Web.RFC7807;
using mireza.Migration.Core;
using MelveVia.Grpc.Common.Models;

namespace PoweredBy.Web.Controllers.ZenroVoApi
{
    public abstract class BaseApiController : ApiController
    {
        public const int MAX_ITEMS_TO_INSERT_UPDATE = 50;

        protected readonly IApiDependencies _dependencies;
        private static readonly Logger _logger = LogManager.GetLogger(typeof(BaseApiController).FullName);

        protected const int CONFIG_NEEDS_UPGRADE = 1;

        protected BaseApiController(IApiDependencies apiDependencies)
        {
            _dependencies = apiDependencies ?? throw new ArgumentNullException(nameof(apiDependencies));
        }

        /// <summary>
        /// Delegates to the static helper, so a request without a PrincipalData carrying a
        /// UserIdentity fails with 401.
        /// </summary>
        protected UserIdentity GetUserIdentity()
        {
            return AuthenticationApiController.UserIdentity(ControllerContext.RequestContext);
        }
        protected void CheckLicense(Guid projectId, string domain, MigrationPlatformExport source, MigrationPlatformImport destination)
        {

            try
            {
                ActionResult<LicenseInfo> licenseActionResult = _dependencies.LicenseManager.GetLicenseInfo(projectId, false);

                // A failed call, a null value and an empty key all produce the same generic 400,
                // so the client cannot tell which check failed.
                if (!licenseActionResult.Success || licenseActionResult.Value == null || string.IsNullOrEmpty(licenseActionResult.Value.Key))
                {
                    throw new RFC7807Exception(new RFC7807.RFC7807ProblemDetails(System.Net.HttpStatusCode.BadRequest) { Detail = "Server error. Contact your administrator." });
                }

                // The key is validated against the given domain and platforms; every state except
                // Valid is rejected.
                LicenseState licenseState = _dependencies.LicenseManager.GetLicenseState(licenseActionResult.Value.Key, domain, source, destination);
                if (licenseState != LicenseState.Valid)
                {
                    throw new RFC7807Exception(new RFC7807.RFC7807ProblemDetails(System.Net.HttpStatusCode.BadRequest) { Detail = "License error. Contact your administrator." });
                }
            }
            catch (RFC7807Exception)
            {
                // Rethrowing here keeps the specific 400 problems above from being wrapped into
                // the generic 500 below.
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "License error. Contact your administrator.");
                // The full exception goes only to the log; the client gets a 500 with the same
                // generic license message.
                throw new RFC7807Exception(new RFC7807.RFC7807ProblemDetails(System.Net.HttpStatusCode.InternalServerError) { Detail = "License error. Contact your administrator." });
            }

        }
        protected string GetProjectDomainName(Guid projectId, string currentDomain)
        {
            string customDomain = _dependencies.ProjectConnectionRepository.GetProjectDomainFromDestConnection(projectId);
            // A null or empty custom domain falls back to currentDomain, which is returned with
            // its casing unchanged. A custom domain is lowercased, so "Example.COM" becomes
            // "example.com".
            if (string.IsNullOrEmpty(customDomain))
            {
                return currentDomain;
            }

            return customDomain.ToLower();
        }
    }
}
