/*
 * Receives one uploaded file, stores it under a random folder inside a per-configuration temp
 * folder, checks it, and returns the outcome as a camel-cased JSON string. The file is first saved
 * under a random name. GetFileStatus and then Verify decide whether it is moved to its original
 * file name. After any non-throwing outcome, the random-named file is removed, old temp files are
 * cleaned up and the upload is audited. Exceptions are logged, audited and turned into a failure
 * status rather than an HTTP error.
 */
using System;
using System.Web;
using System.Web.Mvc;
using MelveVia.Grpc.Common.Models;
using mireza.Common;
using Newtonsoft.Json;
using NLog;
using Pri.LongPath;
using PoweredBy.Domain.Localization;
using PoweredBy.Localization;
using PoweredBy.Web.Helpers;
using PoweredBy.Web.Models.Common;
using Newtonsoft.Json.Serialization;
using PoweredBy.Domain.Interfaces;

namespace PoweredBy.Web.Controllers
{
    [Authorize]
    public class FileUploadController : Controller
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly ICommonWebDependencies _dependencies;
        private readonly IUploadedFileChecker _uploadedFileChecker;

        public FileUploadController(ICommonWebDependencies dependencies)
        {
            // Construction fails early, rather than at upload time, when the dependencies or their
            // UploadedFileChecker are missing.
            _dependencies = dependencies ?? throw new ArgumentNullException(nameof(dependencies));
            _uploadedFileChecker = _dependencies.UploadedFileChecker ?? throw new ArgumentNullException(nameof(_dependencies.UploadedFileChecker));
        }

        [HttpPost, ValidateAntiForgeryToken, UserInfoFilter, AuthorizeAction(AccessLevel.Default)]
        public string UploadFile(HttpPostedFileBase uploadedFile, string accept, string platform)
        {
            var result = new ActionResult<FileUploadResultModel>();

            try
            {
                var tempDirectory = GetTempDirectory();

                var configurationId = _dependencies.UserInfoProvider.CurrentUser.ConfigurationInfo.ConfigurationId.ToString();
                var randomFolder = Guid.NewGuid().ToString();

                // The layout is temp/configurationId/guid. For example, configuration 7 gives
                // temp\7\<guid>, so repeated uploads of the same name never share a folder.
                var safeTempFolder = Path.Combine(tempDirectory, configurationId, randomFolder);
                Directory.CreateDirectory(safeTempFolder);

                // GetFileName drops any directory part sent by the client; for example,
                // C:\docs\a.csv becomes a.csv.
                var fileName = Path.GetFileName(uploadedFile.FileName);

                var randomFilePath = Guid.NewGuid().ToString();
                // The file is first written under a GUID name, so the checks run before the
                // client-supplied name is used on disk.
                var randomTempFilePath = Path.Combine(safeTempFolder, randomFilePath);
                uploadedFile.SaveAs(randomTempFilePath);

                // GetFileStatus gets the original name plus the request's accept and platform
                // values and fills message on rejection; Verify is reached only if it passes.
                if (!_uploadedFileChecker.GetFileStatus(randomTempFilePath, uploadedFile.FileName, accept, platform, out string message))
                {
                    result.Status = new Status
                    {
                        Success = false,
                        Message = message
                    };
                }
                else if (_uploadedFileChecker.Verify(randomTempFilePath))
                {
                    var safeTempFilePath = Path.Combine(safeTempFolder, fileName);
                    // Only the relative path configurationId\guid\fileName is returned to the
                    // client, not the full temp path.
                    var relativeFilePath = Path.Combine(configurationId, randomFolder, fileName);

                    SafeFileUtils.MoveFileSafe(randomTempFilePath, safeTempFilePath);

                    result.Status = new Status
                    {
                        Success = true
                    };
                    result.Value = new FileUploadResultModel
                    {
                        FileName = fileName,
                        RelativePath = relativeFilePath
                    };
                }
                else
                {
                    // This covers files that pass GetFileStatus but fail Verify; they keep the
                    // random name and are never moved to fileName.
                    result.Status = new Status
                    {
                        Success = false,
                        Message = Localizer.Get("Controller_General_FileTypeVerificationError")
                    };
                }

                // Targets the random name, so on both rejection branches it discards the file that
                // failed the checks.
                SafeFileUtils.RemoveFileSafe(randomTempFilePath);
                // Called after every non-throwing upload with the value 120; the unit of that
                // value is defined by LocationManager.
                _dependencies.LocationManager.CleanUpTemporaryFiles(120);
                // Audited with the stripped file name whatever the check result was.
                _dependencies.AuditManager.AuditInfo(AuditMessage.Create("Audit_File_Upload_Action_A0", fileName));
            }
            catch (Exception ex)
            {
                // The same localized key is used for the log entry and for the client's message.
                _logger.Error(ex, Localizer.Get("Controller_General_FileSaving_Error"));
                _dependencies.AuditManager.AuditError(AuditMessage.Create("Error_File_Upload_Action_E0"), ex);

                result.Status = new Status
                {
                    Success = false,
                    Message = Localizer.Get("Controller_General_FileSaving_Error")
                };
            }

            // Camel-case naming makes Status.Success serialize as status.success; the action
            // returns this JSON text instead of an MVC result.
            var settings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            var json = JsonConvert.SerializeObject(result, settings);

            return json;
        }

        /// <summary>
        /// Asks LocationManager for the temp folder with the flag set to false.
        /// </summary>
        private string GetTempDirectory()
        {
            var tempFolder = _dependencies.LocationManager.GetTempFolder(false);

            return tempFolder;
        }
    }
}
