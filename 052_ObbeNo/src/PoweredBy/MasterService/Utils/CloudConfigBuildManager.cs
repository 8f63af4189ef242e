/*
 * Builds per-project MSI installers on demand and caches them on disk under a folder named by the
 * zipper executable's assembly version, recording each one in a settings repository.
 * GenerateInstaller first looks up an existing file id by project, version, lowercased trimmed
 * name and service URL, and returns the cached MSI if it is still on disk. Otherwise, under a
 * process-wide lock, it allocates a new Guid, unzips the source bundle once if needed, runs
 * heat.exe and then candleAndLight.cmd from the folder named by the MirezaHome variable, deletes
 * intermediate output and inserts the new settings row. Every external tool runs through one
 * helper that waits up to five minutes and throws on a nonzero exit code.
 */
using MelveVia.Grpc.Common.Interfaces;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using NLog;
using PoweredBy.Common.Models;
using PoweredBy.Common.StorageLocationManager;
using PoweredBy.Common.Utils;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.MasterService.Utils
{
    public class CloudConfigBuildManager : ICloudConfigBuildManager
    {
        /// <summary>
        /// These formats build the installer and debug-symbol file names from a file Guid, e.g.
        /// {guid}.msi; the .wixpdb sibling is deleted after each build.
        /// </summary>
        public const string CLOUD_CONFIG_MSI_NAME_FORMAT = "{0}.msi";
        public const string CLOUD_CONFIG_MSI_WIXPDB_FILE_FORMAT = "{0}.wixpdb";
        /// <summary>
        /// This executable both unzips the source bundle and, through its assembly version, names
        /// the version folder that every build path sits under.
        /// </summary>
        private const string CLOUD_CONFIG_ZIPPER = "CloudConfig.Zipper.exe";

        private static readonly Logger Logger = LogManager.GetLogger(nameof(CloudConfigBuildManager));
        /// <summary>
        /// Static, so generations are serialized across every instance in the process, not just
        /// this one.
        /// </summary>
        private static readonly object FileLock = new object();
        /// <summary>
        /// Lazily filled path caches; once set they are kept for the lifetime of the instance.
        /// </summary>
        private string rootFolder;
        private string buildFolder;
        private readonly IStorageLocationManager storageLocationManager;
        private readonly ICloudConfigMsiSettingsRepository cloudConfigMsiSettingsRepository;

        /// <summary>
        /// Both dependencies are required; a null throws ArgumentNullException at construction
        /// rather than failing on first use.
        /// </summary>
        public CloudConfigBuildManager(IStorageLocationManager storageLocationManager, ICloudConfigMsiSettingsRepository cloudConfigMsiSettingsRepository)
        {
            if (storageLocationManager == null)
            {
                throw new ArgumentNullException(nameof(storageLocationManager));
            }

            if (cloudConfigMsiSettingsRepository == null)
            {
                throw new ArgumentNullException(nameof(cloudConfigMsiSettingsRepository));
            }

            this.storageLocationManager = storageLocationManager;
            this.cloudConfigMsiSettingsRepository = cloudConfigMsiSettingsRepository;
        }

        private string CloudConfigRootFolder()
        {
            if (string.IsNullOrEmpty(rootFolder))
            {
                rootFolder = Path.Combine(Path.Combine(this.storageLocationManager.GetCommonApplicationFolder(), "CloudConfigBuilds"), CloudConfigVersionFolder());
            }

            return rootFolder;
        }

        /// <summary>
        /// Extracted source lives in a Source subfolder of the version root and is shared by every
        /// project.
        /// </summary>
        private string CloudConfigBuildFolder()
        {
            if (string.IsNullOrEmpty(buildFolder))
            {
                buildFolder = Path.Combine(CloudConfigRootFolder(), "Source");
            }

            return buildFolder;
        }

        /// <summary>
        /// Extracts the source bundle only once per version folder and returns false instead of
        /// throwing, so the caller can report Failed.
        /// </summary>
        private bool PrepareCloudConfigSourceFilesIfNeeded()
        {
            try
            {
                // Product.wxs serves as the marker that extraction already completed.
                if (File.Exists(Path.Combine(CloudConfigBuildFolder(), "Product.wxs"))) // a file of the bundle the 074 zipper packs (it packs no build.txt)
                {
                    Logger.Debug("CloudConfigSource is present");
                    return true;
                }

                Logger.Debug("Extracting CloudConfigSource");

                var buildFolderInfo = new DirectoryInfo(CloudConfigBuildFolder());

                if (!buildFolderInfo.Exists)
                {
                    Directory.CreateDirectory(CloudConfigBuildFolder());
                    Logger.Debug("Created folder: {Folder}", CloudConfigBuildFolder());
                }

                var appFolder = GetApplicationFolder();
                var zipFile = Path.Combine(appFolder, "CloudConfigBuild.zip");
                var msiGeneratorPath = Path.Combine(appFolder, CLOUD_CONFIG_ZIPPER); // the bundle's unzip is the 074 zipper's

                // The zipper runs in unzip mode on CloudConfigBuild.zip beside the service
                // assembly; each path is quoted together with its key so spaces survive argument
                // parsing.
                var msiGeneratorPs = new ProcessStartInfo
                {
                    UseShellExecute = false,
                    FileName = msiGeneratorPath,
                    Arguments = $"mode=unzip \"zipfile={zipFile}\" \"unzipdestination={CloudConfigBuildFolder()}\""
                };

                Logger.Debug("Starting process: {FileName} {Args}", msiGeneratorPs.FileName, msiGeneratorPs.Arguments);

                StartProcessAndValidateResults(msiGeneratorPs);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to prepare cloud config source files");
            }

            return false;
        }

        private static string GetApplicationFolder()
        {
            var UriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);

            var directoryName = Path.GetDirectoryName(Uri.UnescapeDataString(UriBuilder.Path + UriBuilder.Fragment));
            if (string.IsNullOrEmpty(directoryName))
            {
                throw new DirectoryNotFoundException("Cannot get master service application directory");
            }

            return directoryName;
        }

        /// <summary>
        /// MsiName and WebApiServiceUrl must be non-null, because both are lowercased and trimmed
        /// before use. That normalized pair, the project id and the version form the lookup key, so
        /// ' Setup ' and 'setup' hit the same entry. Status keeps its default when the freshly
        /// chosen path already exists, and the settings row is inserted whatever generation
        /// returns.
        /// </summary>
        public GenerateCloudConfigMsiResult GenerateInstaller(GenerateCloudConfigMsiParameters parameters)
        {
            var result = new GenerateCloudConfigMsiResult();
            var version = CloudConfigVersionFolder();
            var fileId = cloudConfigMsiSettingsRepository.GetFileId(parameters.ProjectId, version, parameters.MsiName.ToLower().Trim(), parameters.WebApiServiceUrl.ToLower().Trim());
            if (fileId != null)
            {
                // Cloud config file exists in database, check if something has disappeared
                Logger.Debug("{ProjectId}:{Version}:{Name}:{ServiceUrl} = {FileId}", parameters.ProjectId, version, parameters.MsiName, parameters.WebApiServiceUrl, fileId.Value);

                var filePath = GetMsiFilePath(parameters, fileId.Value);
                // A recorded id counts only if its MSI is still on disk; otherwise a new one is
                // built under a new id rather than reusing the old one.
                if (File.Exists(filePath))
                {
                    Logger.Debug("Cloud config msi file already exists {FilePath}", filePath);
                    result.InstallerPath = filePath;
                    result.FileId = fileId.Value;
                    result.Status = GenerateCloudConfigMsiStatus.Ok;
                    return result;
                }

                Logger.Debug("{FilePath} is missing, regenerating cloud config msi", filePath);
            }

            // Generation and the insert run under the static lock, so two requests in this process
            // never run the build tools at the same time.
            lock(FileLock)
            {
                // A fresh Guid per generation gives each build its own MSI name, so an older file
                // is never overwritten.
                var setting = new CloudConfigMsiSettingsEntry
                {
                    ProjectId = parameters.ProjectId,
                    FileId = Guid.NewGuid(),
                    Name = parameters.MsiName.ToLower().Trim(),
                    ServiceUrl = parameters.WebApiServiceUrl.ToLower().Trim(),
                    Version = version
                };
                Logger.Debug("Allocated {fileId} for new generated cloud config msi file", setting.FileId);

                var msiFilePath = GetMsiFilePath(parameters, setting.FileId);
                if (!File.Exists(msiFilePath))
                {
                    var genState = GenerateCloudConfigInstaller(parameters, setting.FileId);

                    result.Status = genState;

                    Logger.Debug("Finished generation of cloud config msi with state: {State}", genState.ToString("G"));
                }

                result.FileId = setting.FileId;
                result.InstallerPath = msiFilePath;
                setting.MsiFilePath = msiFilePath;

                // The row is written whatever status generation returned, and its id is what later
                // calls find through GetFileId.
                SafeActionUtil.Execute(() => cloudConfigMsiSettingsRepository.Insert(setting));
            }

            return result;
        }

        /// <summary>
        /// Builds Installers/{ProjectId}/{fileId}.msi under the version root; any exception is
        /// logged and an empty string is returned instead.
        /// </summary>
        private string GetMsiFilePath(GenerateCloudConfigMsiParameters parameters, Guid fileId)
        {
            var filePath = string.Empty;

            try
            {
                filePath = Path.Combine(CloudConfigRootFolder(), "Installers", parameters.ProjectId.ToString(), string.Format(CLOUD_CONFIG_MSI_NAME_FORMAT, fileId.ToString()));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Cannot generate file path for MSI");
            }

            return filePath;
        }

        private string CloudConfigVersionFolder()
        {
            return AssemblyName.GetAssemblyName(Path.Combine(GetApplicationFolder(), CLOUD_CONFIG_ZIPPER)).Version.ToString();
        }

        /// <summary>
        /// Order matters: the source must be extracted and the tools present before heat runs, heat
        /// writes the wxs that candleAndLight consumes, and cleanup comes last. Missing tools give
        /// WixNotFound; any exception, including a tool's timeout or nonzero exit, gives Failed.
        /// </summary>
        private GenerateCloudConfigMsiStatus GenerateCloudConfigInstaller(GenerateCloudConfigMsiParameters parameters, Guid fileId)
        {
            try
            {
                if (!PrepareCloudConfigSourceFilesIfNeeded())
                {
                    Logger.Warn("Cloud config source is not available");
                    return GenerateCloudConfigMsiStatus.Failed;
                }

                if (!GenerationPackageIsAvailable())
                {
                    return GenerateCloudConfigMsiStatus.WixNotFound;
                }

                // This per-project output folder holds the project's MSIs and its temporary Source
                // folder.
                var folderPath = Path.Combine(CloudConfigRootFolder(), "Installers", parameters.ProjectId.ToString());

                if (!Directory.Exists(folderPath))
                {
                    Logger.Debug("Creating folder {FolderPath}", folderPath);
                    Directory.CreateDirectory(folderPath);
                }

                var buildToolsRootFolder = GetBuildToolRootFolder();
                var psi = new ProcessStartInfo
                {
                    UseShellExecute = false,
                    FileName = Path.Combine(buildToolsRootFolder, "heat.exe")
                };

                // Each option is appended with a leading space. For project 42 the component group
                // is Product.42, and heat writes Source/Product.42.wxs in the project folder.
                var args = new StringBuilder();

                args.AppendFormat(@" dir ""{0}"" -ag", Path.Combine(folderPath, "Source"));
                args.AppendFormat(" -dr PROJECTFOLDER -cg Product.{0} -suid -srd -var var.SourceDir", parameters.ProjectId);
                args.AppendFormat(@" -o ""{0}""", Path.Combine(folderPath, "Source", $"Product.{parameters.ProjectId}.wxs"));
                // Caller-supplied values go through EscapeArgument so embedded quotes and
                // backslashes reach the tool intact inside the surrounding quotes; folder paths
                // are quoted but not escaped.
                args.AppendFormat(@" -dApiServiceUrl=""{0}""", EscapeArgument(parameters.WebApiServiceUrl));
                args.AppendFormat(@" -dToken=""{0}""", EscapeArgument(parameters.Token));
                args.AppendFormat(@" -dSourceDir=""{0}""", CloudConfigBuildFolder());
                args.AppendFormat(@" -dLogFile=""{0}""", CloudConfigBuildFolder());
                args.AppendFormat(@" -dCLOUDCONFIG_PRODUCT_NAME=""{0}""", EscapeArgument(parameters.MsiName));
                args.AppendFormat(@" -dBIN_VERSION=""{0}""", CloudConfigVersionFolder());
                args.AppendFormat(@" -wx -srd ""{0}""", buildToolsRootFolder);
                args.AppendFormat(@" -dxsltc ""{0}""", buildToolsRootFolder);
                args.AppendFormat(@" ""{0}""", buildToolsRootFolder);
                args.AppendFormat(@" -dbinaryPath=""{0}""", CloudConfigBuildFolder());
                args.AppendFormat(@" -dsrcpath=""{0}""", CloudConfigBuildFolder());
                args.AppendFormat(@" -dwixpath=""{0}""", CloudConfigBuildFolder());
                args.AppendFormat(@" -dsslcert=""""");

                psi.Arguments = args.ToString();
                Logger.Debug("Start heat to generate package items: {FileName} {Args}", psi.FileName, psi.Arguments);

                StartProcessAndValidateResults(psi);

                // The build script receives the target MSI path first and the project id second,
                // followed by the tool folder and the project Source folder.
                var psib = new ProcessStartInfo
                {
                    UseShellExecute = false,
                    LoadUserProfile = true,
                    FileName = Path.Combine(buildToolsRootFolder, "candleAndLight.cmd")
                };

                var argsib = new StringBuilder();

                // The MSI is named by fileId, matching the path GenerateInstaller reports to its
                // caller.
                var fileName = Path.Combine(folderPath, string.Format(CLOUD_CONFIG_MSI_NAME_FORMAT, fileId));

                argsib.AppendFormat(@" ""{0}""", fileName);
                argsib.AppendFormat(@" ""{0}""", parameters.ProjectId);
                argsib.AppendFormat(@" -wx -srd ""{0}""", buildToolsRootFolder);
                argsib.AppendFormat(@" -dxsltc ""{0}""", buildToolsRootFolder);
                argsib.AppendFormat(@" ""{0}""", buildToolsRootFolder);
                argsib.AppendFormat(@" ""{0}""", Path.Combine(folderPath, "Source"));
                argsib.AppendFormat(@" ""{0}""", Path.Combine(folderPath, "Source"));
                argsib.AppendFormat(@" ""{0}""", Path.Combine(folderPath, "Source"));

                psib.Arguments = argsib.ToString();
                Logger.Debug("Start candle to generate package: {FileName} {Args}", psib.FileName, psib.Arguments);

                StartProcessAndValidateResults(psib);

                // Cleanup failures are logged inside the method and do not change the Ok result.
                PostProcessGeneratedInstallerFile(parameters, fileId);

                return GenerateCloudConfigMsiStatus.Ok;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unexpected cloud config generation error");
            }

            return GenerateCloudConfigMsiStatus.Failed;
        }

        /// <summary>
        /// Backslashes are counted and doubled only when they come before a quote or the end of the
        /// string, where the caller adds a closing quote. For example, a\"b becomes a\\\"b (the one
        /// backslash doubled, plus one to escape the quote), and C:\dir\ becomes C:\dir\\. Null is
        /// returned as null.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (value == null)
            {
                return null;
            }

            var escaped = new StringBuilder();
            var backslashes = 0;

            foreach (var c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    escaped.Append('\\', backslashes * 2 + 1);
                    escaped.Append('"');
                }
                else
                {
                    escaped.Append('\\', backslashes);
                    escaped.Append(c);
                }

                // Any other character ends a backslash run, so the count resets once the pending
                // backslashes are written.
                backslashes = 0;
            }

            // Trailing backslashes are doubled so the closing quote added by the caller is not
            // escaped.
            escaped.Append('\\', backslashes * 2);

            return escaped.ToString();
        }

        /// <summary>
        /// Blocks for up to five minutes. On timeout the process is killed and an exception thrown,
        /// and a nonzero exit code also throws, so callers treat a normal return as success.
        /// </summary>
        private static void StartProcessAndValidateResults(ProcessStartInfo psi)
        {
            using (var process = Process.Start(psi))
            {
                if (process == null)
                {
                    throw new Exception($"Failed to start process {psi.FileName}");
                }

                if (!process.WaitForExit((int) TimeSpan.FromMinutes(5).TotalMilliseconds))
                {
                    process.Kill();
                    throw new Exception($"Process {psi.FileName} timed out");
                }

                if (process.ExitCode != 0)
                {
                    throw new Exception($"Failed with exit code {process.ExitCode} {psi.FileName}");
                }

                Logger.Debug("Finished process {fileName}", psi.FileName);
            }
        }

        /// <summary>
        /// Requires the MirezaHome-derived folder plus both heat.exe and candleAndLight.cmd; an
        /// unset variable yields false rather than an exception.
        /// </summary>
        private bool GenerationPackageIsAvailable()
        {
            var buildToolRootFolder = GetBuildToolRootFolder();

            Logger.Debug("Using build tool root folder: {BuildToolRootFolder}", buildToolRootFolder);

            var isReady = !string.IsNullOrEmpty(buildToolRootFolder) &&
                          Directory.Exists(buildToolRootFolder) &&
                          File.Exists(Path.Combine(buildToolRootFolder, "heat.exe")) &&
                          File.Exists(Path.Combine(buildToolRootFolder, "candleAndLight.cmd"));

            if (!isReady)
            {
                Logger.Warn("Generation packages are not available or missing files");
            }

            return isReady;
        }

        private string GetBuildToolRootFolder()
        {
            // Machine-level variables are read from the registry; Mono reads none, so the process's own is taken there.
            var folderPath = Environment.GetEnvironmentVariable("MirezaHome", EnvironmentVariableTarget.Machine) ?? Environment.GetEnvironmentVariable("MirezaHome");
            // If the variable is unset in both scopes, null is returned and the caller treats the
            // tools as missing; otherwise the mireza subfolder is the tool root.
            if (!string.IsNullOrEmpty(folderPath))
            {
                folderPath = Path.Combine(folderPath, "mireza");
            }

            return folderPath;
        }

        /// <summary>
        /// Removes the per-project Source folder and the {fileId}.wixpdb beside the MSI, leaving
        /// only the installer. Errors are logged and swallowed so a finished MSI is still reported
        /// Ok.
        /// </summary>
        private void PostProcessGeneratedInstallerFile(GenerateCloudConfigMsiParameters parameters, Guid fileId)
        {
            try
            {
                Logger.Debug("Remove intermediate files generated in wix process");

                var folderPath = Path.Combine(CloudConfigRootFolder(), "Installers", parameters.ProjectId.ToString());
                var sourceFolder = new DirectoryInfo(Path.Combine(folderPath, "Source"));
                if (sourceFolder.Exists)
                {
                    sourceFolder.Delete(true);
                }

                var wixpdbFilePath = Path.Combine(folderPath, string.Format(CLOUD_CONFIG_MSI_WIXPDB_FILE_FORMAT, fileId));

                if (File.Exists(wixpdbFilePath))
                {
                    File.Delete(wixpdbFilePath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to post process generated cloud config msi installer");
            }
        }
    }
}
