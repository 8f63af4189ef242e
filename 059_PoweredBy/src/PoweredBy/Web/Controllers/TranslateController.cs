/*
 * Serves the English localization resource entries to the client as a list of key/value pairs, and
 * reports failure through the result status rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using MelveVia.Grpc.Common.Enums;
using MelveVia.Grpc.Common.Models;
using PoweredBy.Domain.Localization;
using PoweredBy.Localization;
using PoweredBy.Web.Helpers;
using NLog;

namespace PoweredBy.Web.Controllers
{
    public class TranslateController : BaseApiController
    {
        private readonly ILocalizationProvider _localizationProvider;
        public TranslateController(ICommonWebDependencies dependencies) : base(dependencies)
        {
            if (dependencies == null)
            {
                throw new ArgumentNullException(nameof(dependencies));
            }

            // The provider is taken from the shared dependencies once, so Get always reads through
            // this instance.
            _localizationProvider = dependencies.LocalizationProvider;
        }

        private static readonly Logger Logger = LogManager.GetLogger(nameof(TranslateController));

        [HttpGet]
        [AuthorizeAction(AccessLevel.CustomerUser)]
        public ActionResult<List<KeyValuePair<string, string>>> Get()
        {
            var resultModel = new ActionResult<List<KeyValuePair<string, string>>>();
            try
            {
                // Always reads the "en-EN" culture whoever the caller is. ToList runs inside the
                // try, so errors raised while enumerating are caught too.
                resultModel.Value = _localizationProvider.GetAllResourceEntries("en-EN").ToList();
                resultModel.Status = new Status { Success = true };
                return resultModel;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to read mlu keys");
                // On failure, Value stays unset and the message is localized through the base
                // class's dependencies.
                resultModel.Status = new Status
                {
                    Success = false,
                    Message = _dependencies.LocalizationProvider.Get("Misc.Error_Notification_Content")
                };
            }

            return resultModel;
        }
    }
}
