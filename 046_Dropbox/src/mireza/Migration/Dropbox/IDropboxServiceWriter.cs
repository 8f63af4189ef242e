namespace mireza.Migration.Dropbox
{
    using System.Collections.Generic;

    using global::Dropbox.Api;
    using global::Dropbox.Api.Files;
    using global::Dropbox.Api.Stone;
    using global::Dropbox.Api.Team;

    /// <summary>
    ///   IDropboxServiceWriter abstracts away methods that work with the Dropbox API
    /// </summary>
    public interface IDropboxServiceWriter
    {
        DropboxTeamClient TeamClient { get; }

        List<TeamMemberInfo> GetUsers(MembersListArg membersListArg);

        /// <summary>
        /// The response carries ExportResult metadata. The exported bytes come from its content,
        /// and the response is disposable.
        /// </summary>
        IDownloadResponse<ExportResult> Export(DropboxClientArgs dropboxServiceArg, ExportArg exportArg);
    }
}
