/*
 * Lets the signed-in user check, start and stop a drive readiness scan for their current
 * configuration, and download its results file. Every call identifies the scan by the current
 * user's ConfigurationId and CustomerId and reaches the migration service through IServiceCaller.
 * Status queries go through SendMessage and are awaited, while start and stop go through
 * SendCommand. Start reads the status first and refuses with a bad request unless the service
 * reports that a scan is required. File and Path here come from Pri.LongPath, since System.IO is
 * not imported.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using NLog;
using Pri.LongPath;
using PoweredBy.MigrationInterface;
using PoweredBy.MigrationInterface.NServiceBus.DriveReadiness;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Utils;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class DriveReadinessController : BaseApiController
    {
        private static readonly Logger _logger = LogManager.GetLogger("DriveReadinessController");
        private readonly IServiceCaller _serviceCaller;
        private readonly IMigrationService _migrationService;


        public DriveReadinessController(ICommonWebDependencies dependencies, IServiceCaller serviceCaller, IMigrationService migrationService) :
            base(dependencies)
        {
            // Both collaborators are required, and a null one throws ArgumentNullException.
            _serviceCaller = serviceCaller ?? throw new ArgumentNullException(nameof(serviceCaller));
            _migrationService = migrationService ?? throw new ArgumentNullException(nameof(migrationService));
        }

        [HttpGet]
        [TrackingRequest(UsingIpAddress = false)]
        public async Task<IHttpActionResult> Status(bool includeTests = false)
        {
            // There is no try/catch here, so unlike in Start and Stop, a failure from the service
            // call propagates out of the action.
            var result = await GetDriveReadinessResult(includeTests);
            return Ok(result);
        }

        [TrackingRequest(UsingIpAddress = false)]
        [HttpPost]
        public async Task<IHttpActionResult> Start()
        {
            try
            {
                var status = await GetDriveReadinessResult(false);

                // When RequiredForConfig is false the service sees no need for a new scan, so no
                // command is sent and the client gets 400 with the explanatory text.
                if (!status.RequiredForConfig)
                {
                    return BadRequest("It has been 24 hrs since the last scan. Run only needed for 24 hrs since last run or when parameters are changed.");
                }

                StartDriveReadinessScan command = new StartDriveReadinessScan
                {
                    ConfigurationId = Dependencies.UserInfoProvider.CurrentUser.ConfigurationInfo.ConfigurationId,
                    CustomerId = Dependencies.UserInfoProvider.CurrentUser.CustomerId
                };

                // Ok is returned as soon as SendCommand returns, and the scan's progress is read
                // later through Status.
                _serviceCaller.SendCommand(() => _migrationService.StartDriveReadinessScan(command));
                return Ok();

            }
            catch (ServiceCommunicationException ex)
            {
                // Communication failures and any other exception are handled the same way: they
                // are logged and a bare 500 is returned.
                _logger.Error(ex, "Error sending DriveReadiness command.");
                return InternalServerError();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error sending DriveReadiness command.");
                return InternalServerError();
            }
        }

        [HttpPost]
        [TrackingRequest(UsingIpAddress = false)]
        public IHttpActionResult Stop()
        {
            try
            {
                StopDriveReadinessScan command = new StopDriveReadinessScan
                {
                    ConfigurationId = Dependencies.UserInfoProvider.CurrentUser.ConfigurationInfo.ConfigurationId,
                    CustomerId = Dependencies.UserInfoProvider.CurrentUser.CustomerId
                };

                _serviceCaller.SendCommand(() => _migrationService.StopDriveReadinessScan(command));

                return Ok();

            }
            catch (ServiceCommunicationException ex)
            {
                _logger.Error(ex, "Error sending DriveReadiness command.");
                return InternalServerError();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error sending DriveReadiness command.");
                return InternalServerError();
            }
        }

        [HttpGet]
        [TrackingRequest(UsingIpAddress = false)]
        [NoCache]
        public async Task<HttpResponseMessage> Results()
        {
            var result = await GetDriveReadinessResult(false);

            // A missing path, or a path whose file no longer exists, yields 404 rather than an
            // empty download.
            if (string.IsNullOrEmpty(result.ResultsPath) || !File.Exists(result.ResultsPath))
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            var response = new HttpResponseMessage();
            response.StatusCode = HttpStatusCode.OK;
            // StreamContent takes the open file stream and disposes it with the response, so the
            // file is read as it is sent rather than loaded here first.
            response.Content = new StreamContent(File.OpenRead(result.ResultsPath));
            response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/xlsx");
            // The attachment disposition with the bare file name makes browsers save the file
            // instead of displaying it.
            response.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment")
            {
                FileName = Path.GetFileName(result.ResultsPath)
            };
            return response;
        }

        private async Task<DriveReadinessScanStatus> GetDriveReadinessResult(bool includeTests)
        {
            // includeTests is only passed through to the service, and Start and Results always ask
            // without tests.
            DriveReadinessScanStatusRequest request = new DriveReadinessScanStatusRequest
            {
                ConfigurationId = Dependencies.UserInfoProvider.CurrentUser.ConfigurationInfo.ConfigurationId,
                CustomerId = Dependencies.UserInfoProvider.CurrentUser.CustomerId,
                IncludeTests = includeTests
            };

            DriveReadinessScanStatus result = await _serviceCaller.SendMessage(() => _migrationService.GetDriveReadinessScanStatus(request));

            return result;
        }
    }
}
