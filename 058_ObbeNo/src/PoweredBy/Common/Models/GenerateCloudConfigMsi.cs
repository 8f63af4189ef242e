namespace PoweredBy.Common.Models
{
    /// <summary>
    /// What a Cloud Config installer is built for: the project, the installer's file name, the
    /// web API address the installed client reports to, and the project token it sends.
    /// </summary>
    public class GenerateCloudConfigMsiParameters
    {
        public Guid ProjectId { get; set; }

        public string MsiName { get; set; }

        public string WebApiServiceUrl { get; set; }

        public string Token { get; set; }
    }

    /// <summary>
    /// The outcome of building a Cloud Config installer: its status, where the file is and the id
    /// it is downloaded by.
    /// </summary>
    public class GenerateCloudConfigMsiResult
    {
        public GenerateCloudConfigMsiStatus Status { get; set; }

        public string InstallerPath { get; set; }

        public Guid FileId { get; set; }
    }
}
