/*
 * Authorized Web API controller that holds a PowerShell script repository, the common dependencies
 * and a named NLog logger. Its constructor refuses null dependencies, so a wrong container setup
 * fails when the controller is created, not on a later request.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using mireza.Common;
using NLog;
using PoweredBy.Common.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;
using PoweredBy.Domain.ConfigurationModels;
using PoweredBy.Domain.Interfaces;
using Newtonsoft.Json;

namespace PoweredBy.Web.Controllers
{
    /// <summary>
    /// Web API to manage Powershell Scripts
    /// </summary>
    [Authorize]
    public class PowershellScriptsController : ApiController
    {
        private IPowershellScriptRepository _powershellScriptRepository;
        private readonly ICommonDependencies _dependencies;
        /// <summary>
        /// Static, so every controller instance writes to the one
        /// "WebSite.PowershellScriptsController" logger.
        /// </summary>
        private static Logger _logger = LogManager.GetLogger("WebSite.PowershellScriptsController");

        #region Constructor

        public PowershellScriptsController(IPowershellScriptRepository powershellScriptRepository, ICommonDependencies commonDependencies)
        {
            // Each check throws ArgumentNullException with the parameter name before any field is
            // assigned.
            if (powershellScriptRepository == null)
            {
                throw new ArgumentNullException("powershellScriptRepository");
            }

            if (commonDependencies == null)
            {
                throw new ArgumentNullException("commonDependencies");
            }

            this._powershellScriptRepository = powershellScriptRepository;
             _dependencies = commonDependencies;
        }
        #endregion
    }
}
