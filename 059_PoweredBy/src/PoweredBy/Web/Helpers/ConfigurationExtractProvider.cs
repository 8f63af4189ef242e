using System;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Web.Utils;

namespace PoweredBy.Web.Helpers
{
    /// <summary>
    /// Hands the bundle that came with an uploaded configuration (its file token) to the service
    /// machine that extracts it into the project. No service of this build offers an extract
    /// operation, and ConfigurationCreatorHelper sets no file token, so StartNew reports that the
    /// extract cannot run (LastError) and the caller logs and audits it.
    /// </summary>
    public class ConfigurationExtractProvider
    {
        public class ExtractError
        {
            public ExtractError(Exception exception) { Exception = exception; }
            public Exception Exception { get; }
        }

        private readonly IAuditManager _auditManager;
        private readonly IServiceCaller _serviceCaller;

        public ConfigurationExtractProvider(IAuditManager auditManager, IServiceCaller serviceCaller)
        {
            _auditManager = auditManager ?? throw new ArgumentNullException(nameof(auditManager));
            _serviceCaller = serviceCaller ?? throw new ArgumentNullException(nameof(serviceCaller));
        }

        public ExtractError LastError { get; private set; }

        public bool StartNew(string projectId, string fileToken, string fileName, string computerName)
        {
            LastError = null;
            if (string.IsNullOrEmpty(fileToken))
                LastError = new ExtractError(new ArgumentException("No file token was given for " + fileName, nameof(fileToken)));
            else if (string.IsNullOrEmpty(computerName))
                LastError = new ExtractError(new InvalidOperationException("No primary migration service is connected to extract " + fileName));
            else
                LastError = new ExtractError(new NotSupportedException($"The migration service on {computerName} offers no extract of uploaded files ({fileName}, project {projectId})"));
            return LastError == null;
        }
    }
}
