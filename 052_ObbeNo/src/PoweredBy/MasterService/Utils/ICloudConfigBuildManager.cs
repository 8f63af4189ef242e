/*
 * Contract for obtaining a cloud config MSI installer for the given generation parameters.
 */
using PoweredBy.Common.Models;

namespace PoweredBy.MasterService.Utils
{
    public interface ICloudConfigBuildManager
    {
        GenerateCloudConfigMsiResult GenerateInstaller(GenerateCloudConfigMsiParameters parameters);
    }
}
