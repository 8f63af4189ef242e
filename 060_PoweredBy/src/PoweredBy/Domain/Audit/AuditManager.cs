// ReSharper disable CheckNamespace
namespace PoweredBy.Domain.Audit
// ReSharper restore CheckNamespace
{
    using System;
    using PoweredBy.Common.User;
    using PoweredBy.DataAccess.Repositories.Interfaces;
    using PoweredBy.Domain.Localization;

    /// <summary>
    /// Turns audit calls into AuditEntry rows through IAuditRepository.Insert, stamping each with
    /// user, customer, IP address and user agent from a user context and a local DateTime.Now
    /// timestamp.
    /// </summary>
    public class AuditManager : Interfaces.IAuditManager
    {
        private readonly IUserInfoProvider userInfoProvider;
        private readonly IAuditRepository auditRepository;

        /// <summary>
        /// Both dependencies are required; a null argument throws ArgumentNullException, and the
        /// readonly fields are set only here.
        /// </summary>
        public AuditManager(IUserInfoProvider userInfoProvider, IAuditRepository auditRepository)
        {
            this.userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
            this.auditRepository = auditRepository ?? throw new ArgumentNullException(nameof(auditRepository));
        }

        /// <summary>
        /// Writes an Action entry using the user context read at call time; a null parameter string
        /// is stored as an empty string.
        /// </summary>
        public void AuditAction(AuditMessage message, string controllerName, string actionName, string serializedActionParameters = null)
        {
            var currentUser = this.userInfoProvider.CurrentUser.UserContext;

            this.auditRepository.Insert(new DataAccess.Models.AuditEntry
            {
                UserId = currentUser.UserId,
                CustomerId = currentUser.CustomerId,
                IpAddress = currentUser.IpAddress,
                UserAgent = currentUser.UserAgent,
                AuditType = DataAccess.Models.AuditType.Action,
                Date = DateTime.Now,
                Message = message.ToString(),
                Controller = controllerName,
                Action = actionName,
                ActionParameters = serializedActionParameters ?? string.Empty
            });
        }

        /// <summary>
        /// Writes an Error entry; the error message, call stack and extra info each become an empty
        /// string when null, so this path stores no null text in those fields.
        /// </summary>
        public void AuditError(AuditMessage message, string errorMessage, string callstack, string additionalInfo = null)
        {
            var currentUser = this.userInfoProvider.CurrentUser.UserContext;

            this.auditRepository.Insert(new DataAccess.Models.AuditEntry
            {
                UserId = currentUser.UserId,
                CustomerId = currentUser.CustomerId,
                IpAddress = currentUser.IpAddress,
                UserAgent = currentUser.UserAgent,
                AuditType = DataAccess.Models.AuditType.Error,
                Date = DateTime.Now,
                Message = message.ToString(),
                ErrorMessage = errorMessage ?? string.Empty,
                ErrorCallstack = callstack ?? string.Empty,
                AdditionalInfo = additionalInfo ?? string.Empty
            });
        }

        /// <summary>
        /// A null exception is allowed: the null-conditional access passes null message and stack
        /// trace, which the overload above turns into empty strings.
        /// </summary>
        public void AuditError(AuditMessage message, Exception ex, string additionalInfo = null)
        {
            this.AuditError(message, ex?.Message, ex?.StackTrace, additionalInfo);
        }

        /// <summary>
        /// Wraps the plain string with AuditMessage.Create and then takes the exception overload.
        /// </summary>
        public void AuditError(string message, Exception ex)
        {
            this.AuditError(AuditMessage.Create(message), ex);
        }

        /// <summary>
        /// The cast is needed because a bare null would be ambiguous between the string and
        /// Exception overloads; the resulting entry has empty error fields.
        /// </summary>
        public void AuditError(AuditMessage message)
        {
            this.AuditError(message, (Exception)null, null);
        }

        /// <summary>
        /// Reads the current user's context and hands it to the overload below, which accepts any
        /// context.
        /// </summary>
        public void AuditInfo(AuditMessage message)
        {
            var context = this.userInfoProvider.CurrentUser.UserContext;
            this.AuditInfo(message, context);
        }

        /// <summary>
        /// Info entries set only identity fields, type, date and message; controller, action and
        /// error fields are left unassigned.
        /// </summary>
        public void AuditInfo(AuditMessage message, MelveVia.Grpc.Common.Interfaces.IUserContext userContext)
        {
            this.auditRepository.Insert(new DataAccess.Models.AuditEntry
            {
                UserId = userContext.UserId,
                CustomerId = userContext.CustomerId,
                IpAddress = userContext.IpAddress,
                UserAgent = userContext.UserAgent,
                AuditType = DataAccess.Models.AuditType.Info,
                Date = DateTime.Now,
                Message = message.ToString()
            });
        }
    }
}
