using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using NLog;
using PoweredBy.Common.Extensions;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Domain.Localization;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Admin;
using PoweredBy.Web.Models.Common;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Web API for audit administration.
    /// </summary>
    [Authorize]
    public class AdminAuditController : ApiController
    {
        /// <summary>
        /// Class logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("Web");

        private readonly ICommonWebDependencies dependencies;
        private readonly IDataAccessDependencies dataAccessDependencies;

        /// <summary>
        /// Maps a sort column name from the client to the key selector used to order audit rows.
        /// </summary>
        private readonly Dictionary<string, Func<AuditModel, object>> columnSortingMapper;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdminAuditController" /> class.
        /// </summary>
        /// <param name="dependencies">Common web dependencies.</param>
        /// <param name="dataAccessDependencies">Data access dependencies.</param>
        public AdminAuditController(ICommonWebDependencies dependencies, IDataAccessDependencies dataAccessDependencies)
        {
            // Both dependencies are required. Nothing is assigned unless both checks pass.
            if (dependencies == null)
            {
                throw new ArgumentNullException(nameof(dependencies));
            }

            if (dataAccessDependencies == null)
            {
                throw new ArgumentNullException(nameof(dataAccessDependencies));
            }

            this.dependencies = dependencies;
            this.dataAccessDependencies = dataAccessDependencies;
            // Only column names present as keys here have a selector. Lookups use the default
            // ordinal, case-sensitive string comparison.
            this.columnSortingMapper = new Dictionary<string, Func<AuditModel, object>>
            {
                { "UserEmail", e => e.UserEmail },
                { "AuditType", e => e.AuditType },
                { "Date", e => e.Date },
                { "Message", e => e.Message },
                { "IpAddress", e => e.IpAddress },
                { "Note", e => e.Customer },
            };
        }

        /// <summary>
        /// Localizes all based on audit type localized messages of audits.
        /// </summary>
        /// <param name="model">Model with message to localize.</param>
        private void LocalizeMessages(AuditModel model)
        {
            // The stored message is serialized audit data. It is replaced in place with text
            // localized for the current provider, so it must not be deserialized twice.
            model.Message = AuditMessage.Deserialize(model.Message).Localize(this.dependencies.LocalizationProvider);
        }
    }
}
