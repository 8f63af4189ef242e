using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using NLog;
using PoweredBy.Common.Extensions;
using PoweredBy.Domain.Interfaces;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Admin;
using PoweredBy.Web.Models.Common;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Web API for customers management into administration site.
    /// </summary>
    [Authorize]
    public class AdminCustomersController : ApiController
    {
        /// <summary>
        /// Class logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("Web");

        /// <summary>
        /// Defines the <see cref="ICommonWebDependencies"/>.
        /// </summary>
        private readonly ICommonWebDependencies dependencies;

        /// <summary>
        /// Gets the DataAccessDependencies.
        /// </summary>
        private readonly IDataAccessDependencies dataAccessDependencies;

        /// <summary>
        /// Defines the <see cref="columnSortingMapper"/>.
        /// </summary>
        private readonly Dictionary<string, Func<CustomerModel, object>> columnSortingMapper;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdminCustomersController"/> class.
        /// </summary>
        /// <param name="dependencies">Web dependencies.</param>
        /// <param name="dataAccessDependencies">Dependencies.</param>
        public AdminCustomersController(
            ICommonWebDependencies dependencies,
            IDataAccessDependencies dataAccessDependencies)
        {
            // Both dependencies are required. A null throws before any field is assigned.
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
            // Maps a sort column name from the client to a customer key selector. The default
            // comparer makes the lookup case-sensitive, and names not listed here have no
            // selector.
            this.columnSortingMapper = new Dictionary<string, Func<CustomerModel, object>>
            {
                { "Name", e => e.Name },
                { "Email", e => e.Email },
                { "Phone", e => e.Phone },
                { "Address", e => e.Address },
            };
        }
    }
}
