/*
 * Declares uploading a configuration from an XML file path; success is the bool result, with an
 * optional error code and a connections result returned through out parameters.
 */
using PoweredBy.Domain.Models;

namespace PoweredBy.Domain.ConfigurationManagment
{
    public enum UploadConfigurationErrorCode
    {
        SPECIFIED_FILE_DOES_NOT_EXIST = 0,
        ERROR_LOADING_CONFIGURATION = 1,
        UNKNOWN_ERROR = 2
    }

    public interface IConfigurationUploader
    {
        bool UploadConfiguration(string configurationName, string configurationXmlFilePath, bool createNewProject,
            out UploadConfigurationErrorCode? errorCode, out UploadConfigurationConnectionsResult result);
    }
}
