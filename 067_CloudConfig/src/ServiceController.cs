/*
 * Calls the configured web API through RestSharp to post client action logs and to fetch a user's
 * settings, authorizing both with a bearer token from the application configuration. Each public
 * method starts a task for its private request builder and blocks on Result, so callers wait
 * synchronously. Both requests go through Execute, which unwraps the server's
 * CloudConfigActionResult envelope into a ServerResult and joins HTTP, transport and
 * server-reported errors into its message. The constructor also replaces the static certificate
 * validation callback.
 */
using System;
using System.Net;
using System.Net.Security;
using RestSharp;
using CloudConfig.Common;
using CloudConfig.Common.Models;
using CloudConfig.Loggers;
using System.Reflection;
using System.Threading.Tasks;
using CloudConfig.Common.Helpers;

namespace CloudConfig
{
    internal class ServiceController
    {
        private readonly RestClient _restClient;
        private readonly Guid _projectId;
        private readonly CloudConfigLogger _logger = new CloudConfigLogger("ServiceController");
        private readonly ApplicationConfiguration _configuration = ApplicationConfiguration.GetConfiguration();

        public ServiceController()
        {
            try
            {
                // ServicePointManager is static, so this accept-only-without-SSL-errors rule also
                // applies to other web requests in the process.
                ServicePointManager.ServerCertificateValidationCallback = ((sender, certificate, chain, errors) => errors == SslPolicyErrors.None);
                _restClient = new RestClient(_configuration.WebApiServiceUrl);
                // If this block throws, the error is logged and the client stays null with an
                // empty project id; later requests then fail inside their own catch blocks.
                _projectId = _configuration.ProjectId;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Initializing service controller error");
            }
        }

        public void SentActionAsync(ActionType actionType, string email, string message = null)
        {
            try
            {
                // SetAction overwrites ProjectId again from the configuration before sending.
                var action = new CloudConfigLogsModel
                {
                    Action = actionType, UserId = email, ProjectId = _projectId,
                    ClientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    Description = message
                };
                _logger.Debug($"Sending action: {action}");

                // Result blocks until SetAction finishes; the outcome is only logged and never
                // returned.
                var setActionTask = new Task<ServerResult<bool>>(() => SetAction(action));
                setActionTask.Start();
                var result = setActionTask.Result;

                _logger.Debug($"SetAction completed as '{result}'");

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Sending action error");
            }
        }

      
        public ServerResult<CloudConfigAdministartionItemModel> CheckMigrateOutlookProfileFlagAsync(string email)
        {

            var executingTask = new Task<ServerResult<CloudConfigAdministartionItemModel>>(() => CheckMigrateOutlookProfileFlag(email));
            executingTask.Start();

            // The private method catches its own errors, so request failures come back as an
            // unsuccessful result rather than an exception here.
            return executingTask.Result;
        }

        private ServerResult<CloudConfigAdministartionItemModel> CheckMigrateOutlookProfileFlag(string importName)
        {

            // This success default is always replaced, either by Execute's result or by the
            // failure set in the catch block.
            ServerResult<CloudConfigAdministartionItemModel> result = new ServerResult<CloudConfigAdministartionItemModel>();
            try
            {
                RestRequest request =
                    new RestRequest(CreateCheckMigrateOutlookProfileUrl(importName),
                        Method.GET);

                request.AddHeader("Authorization", "Bearer " + _configuration.Token);
                result = Execute<CloudConfigAdministartionItemModel>(request);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                result.Message = $"Request check migration outlook profile failed with error message {ex.Message}";
                result.Success = false;
            }

            return result;
        }

        private ServerResult<bool> SetAction(CloudConfigLogsModel cloudConfigLogs)
        {
            try
            {
                cloudConfigLogs.ProjectId = _configuration.ProjectId;
                RestRequest request = new RestRequest(GetSetCloudConfigLogUrl(), Method.POST);
                request.AddHeader("Authorization", "Bearer " + _configuration.Token);
                request.AddJsonBody(cloudConfigLogs);
                return Execute<bool>(request);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return new ServerResult<bool>(false, $"Request failed with message {ex.Message}") {Value = false};
            }
        }

        private ServerResult<T> Execute<T>(RestRequest request)
        {
            _logger.Debug($"Request executing: {request}");
            // Transport and HTTP errors surface in the response rather than as an exception here,
            // leaving Data null when the body does not deserialize.
            var response = _restClient.Execute<CloudConfigActionResult<T>>(request);
            var cloudSyncActionResult = response.Data;
            _logger.Debug($"Response: {response.Content}");
            // A missing envelope or Success false gives a failure whose message has, one per line,
            // the status description, any transport error and any server status message.
            if (cloudSyncActionResult == null || !cloudSyncActionResult.Success)
            {
                var error = new System.Text.StringBuilder();
                error.AppendLine(response.StatusDescription);

                if (!string.IsNullOrEmpty(response.ErrorMessage))
                {
                    error.AppendLine(response.ErrorMessage);
                }

                if (cloudSyncActionResult != null && cloudSyncActionResult.Status != null &&
                    !string.IsNullOrEmpty(cloudSyncActionResult.Status.Message))
                {
                    error.AppendLine(cloudSyncActionResult.Status.Message);
                }

                _logger.Warn($"{request.Resource}: {error}");
                return new ServerResult<T>(false) {Message = error.ToString(), Value = default(T)};
            }

            // On success Message stays empty and Value is the server's payload.
            return new ServerResult<T>(true) {Value = cloudSyncActionResult.Value};
        }

        private string CreateCheckMigrateOutlookProfileUrl(string importName)
        {
            // Reserved characters such as '+' and '&' are escaped; '@' may stand in a query as it is.
            return $"/GetSettings?projectId={_configuration.ProjectId}&userId={Uri.EscapeDataString(importName ?? string.Empty).Replace("%40", "@")}";
        }

        private string GetSetCloudConfigLogUrl()
        {
            return "/SetCloudConfigLog";
        }
    }

  
}
