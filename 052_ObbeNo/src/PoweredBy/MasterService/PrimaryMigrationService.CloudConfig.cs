namespace PoweredBy.MasterService
{
    using mireza.Common.DI;
    using PoweredBy.Common.Models;
    using PoweredBy.MasterService.Utils;

    /// <summary>
    /// M14: the portal's request to build the Cloud Config installer of a project (the Cloud
    /// Config administration page, GenerateMsi) is answered by the primary's build manager.
    /// </summary>
    public partial class PrimaryMigrationService
    {
        /// <inheritdoc />
        public GenerateCloudConfigMsiResult GenerateCloudConfigMsi(GenerateCloudConfigMsiParameters parameters)
        {
            mireza.Common.ThrowIf.Argument.IsNull(parameters, nameof(parameters));
            Logger.Info($"GenerateCloudConfigMsi called for project {parameters.ProjectId}, installer '{parameters.MsiName}'");
            return DIProvider.Resolve<ICloudConfigBuildManager>().GenerateInstaller(parameters);
        }
    }
}
