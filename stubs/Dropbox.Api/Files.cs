// Stand-in for the Dropbox.Api library: the files routes and results that the callers use. The
// files of a namespace are the files under <StandInDataFolder>/Dropbox/namespaces/<namespace id>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dropbox.Api.Stone;

namespace Dropbox.Api.Files
{
    /// <summary>Arguments of files/export: the path (or "id:...") of the file.</summary>
    public sealed class ExportArg
    {
        public ExportArg(string path, string exportFormat = null)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
            ExportFormat = exportFormat;
        }

        public string Path { get; }

        public string ExportFormat { get; }
    }

    /// <summary>What an export made: its name, size and hash.</summary>
    public sealed class ExportMetadata
    {
        public ExportMetadata(string name, ulong size, string exportHash)
        {
            Name = name;
            Size = size;
            ExportHash = exportHash;
        }

        public string Name { get; }
        public ulong Size { get; }
        public string ExportHash { get; }
    }

    /// <summary>The format that a file is exported as.</summary>
    public sealed class ExportInfo
    {
        public ExportInfo(string exportAs) { ExportAs = exportAs; }

        public string ExportAs { get; }
    }

    /// <summary>Metadata of a file.</summary>
    public class FileMetadata
    {
        public FileMetadata(string name, string id, ulong size, string pathLower, string pathDisplay, string contentHash, DateTime serverModified, ExportInfo exportInfo = null)
        {
            Name = name;
            Id = id;
            Size = size;
            PathLower = pathLower;
            PathDisplay = pathDisplay;
            ContentHash = contentHash;
            ServerModified = serverModified;
            ClientModified = serverModified;
            ExportInfo = exportInfo;
        }

        public string Name { get; }
        public string Id { get; }
        public ulong Size { get; }
        public string PathLower { get; }
        public string PathDisplay { get; }
        public string ContentHash { get; }
        public DateTime ServerModified { get; }
        public DateTime ClientModified { get; }
        public ExportInfo ExportInfo { get; }
    }

    /// <summary>Result of files/export.</summary>
    public sealed class ExportResult
    {
        public ExportResult(ExportMetadata exportMetadata, FileMetadata fileMetadata)
        {
            ExportMetadata = exportMetadata;
            FileMetadata = fileMetadata;
        }

        public ExportMetadata ExportMetadata { get; }
        public FileMetadata FileMetadata { get; }
    }

    /// <summary>Why a path could not be read.</summary>
    public sealed class LookupError : Union
    {
        public LookupError(string tag) : base(tag) { }

        public bool IsMalformedPath => Is("malformed_path");
        public bool IsNotFound => Is("not_found");
        public bool IsNotFile => Is("not_file");
        public bool IsNotFolder => Is("not_folder");
        public bool IsRestrictedContent => Is("restricted_content");
        public bool IsOther => Is("other");
    }

    /// <summary>Error of files/export.</summary>
    public sealed class ExportError : Union
    {
        public ExportError(string tag, LookupError path = null) : base(tag, path) { }

        public bool IsPath => Is("path");
        public UnionValue<LookupError> AsPath => As<LookupError>("path");
        public bool IsNonExportable => Is("non_exportable");
        public bool IsOther => Is("other");
    }

    /// <summary>Why a write failed.</summary>
    public sealed class WriteError : Union
    {
        public WriteError(string tag) : base(tag) { }

        public bool IsMalformedPath => Is("malformed_path");
        public bool IsConflict => Is("conflict");
        public bool IsNoWritePermission => Is("no_write_permission");
        public bool IsInsufficientSpace => Is("insufficient_space");
        public bool IsDisallowedName => Is("disallowed_name");
        public bool IsTeamFolder => Is("team_folder");
        public bool IsTooManyWriteOperations => Is("too_many_write_operations");
        public bool IsOther => Is("other");
    }

    /// <summary>Why an upload session could not be found or used.</summary>
    public sealed class UploadSessionLookupError : Union
    {
        public UploadSessionLookupError(string tag) : base(tag) { }

        public bool IsNotFound => Is("not_found");
        public bool IsIncorrectOffset => Is("incorrect_offset");
        public bool IsClosed => Is("closed");
        public bool IsNotClosed => Is("not_closed");
        public bool IsTooLarge => Is("too_large");
        public bool IsOther => Is("other");
    }

    /// <summary>Why property groups could not be set on a file.</summary>
    public sealed class InvalidPropertyGroupError : Union
    {
        public InvalidPropertyGroupError(string tag, LookupError path = null) : base(tag, path) { }

        public bool IsTemplateNotFound => Is("template_not_found");
        public bool IsRestrictedContent => Is("restricted_content");
        public bool IsOther => Is("other");
        public bool IsPath => Is("path");
        public UnionValue<LookupError> AsPath => As<LookupError>("path");
        public bool IsUnsupportedFolder => Is("unsupported_folder");
        public bool IsPropertyFieldTooLarge => Is("property_field_too_large");
        public bool IsDoesNotFitTemplate => Is("does_not_fit_template");
    }

    /// <summary>Error of finishing an upload session.</summary>
    public sealed class UploadSessionFinishError : Union
    {
        public UploadSessionFinishError(string tag, object value = null) : base(tag, value) { }

        public bool IsLookupFailed => Is("lookup_failed");
        public UnionValue<UploadSessionLookupError> AsLookupFailed => As<UploadSessionLookupError>("lookup_failed");
        public bool IsPath => Is("path");
        public UnionValue<WriteError> AsPath => As<WriteError>("path");
        public bool IsPropertiesError => Is("properties_error");
        public UnionValue<InvalidPropertyGroupError> AsPropertiesError => As<InvalidPropertyGroupError>("properties_error");
        public bool IsTooManySharedFolderTargets => Is("too_many_shared_folder_targets");
        public bool IsTooManyWriteOperations => Is("too_many_write_operations");
        public bool IsOther => Is("other");
    }

    /// <summary>One entry of a finished upload batch: the file, or why it failed.</summary>
    public sealed class UploadSessionFinishBatchResultEntry : Union
    {
        public UploadSessionFinishBatchResultEntry(FileMetadata success) : base("success", success) { }

        public UploadSessionFinishBatchResultEntry(UploadSessionFinishError failure) : base("failure", failure) { }

        public bool IsSuccess => Is("success");
        public UnionValue<FileMetadata> AsSuccess => As<FileMetadata>("success");
        public bool IsFailure => Is("failure");
        public UnionValue<UploadSessionFinishError> AsFailure => As<UploadSessionFinishError>("failure");
    }

    /// <summary>Error of creating a folder.</summary>
    public sealed class CreateFolderError : Union
    {
        public CreateFolderError(WriteError path) : base("path", path) { }

        public bool IsPath => Is("path");
        public UnionValue<WriteError> AsPath => As<WriteError>("path");
    }

    /// <summary>Error of one folder of a create-folder batch.</summary>
    public sealed class CreateFolderEntryError : Union
    {
        public CreateFolderEntryError(string tag, WriteError path = null) : base(tag, path) { }

        public bool IsPath => Is("path");
        public UnionValue<WriteError> AsPath => As<WriteError>("path");
        public bool IsOther => Is("other");
    }

    /// <summary>One entry of a create-folder batch: success, or why it failed.</summary>
    public sealed class CreateFolderBatchResultEntry : Union
    {
        public CreateFolderBatchResultEntry(CreateFolderEntryError failure) : base("failure", failure) { }

        protected CreateFolderBatchResultEntry(string tag, object value) : base(tag, value) { }

        public bool IsSuccess => Is("success");
        public bool IsFailure => Is("failure");
        public UnionValue<CreateFolderEntryError> AsFailure => As<CreateFolderEntryError>("failure");
    }

    /// <summary>The files routes of a member's client.</summary>
    public sealed class FilesUserRoutes
    {
        private readonly DropboxClient _client;

        internal FilesUserRoutes(DropboxClient client) { _client = client; }

        /// <summary>Exports a file: its content, with the metadata of the export.</summary>
        public Task<IDownloadResponse<ExportResult>> ExportAsync(ExportArg exportArg)
        {
            if (exportArg == null) throw new ArgumentNullException(nameof(exportArg));
            return Task.Run(() =>
            {
                LocalDropbox.CheckToken(_client.TeamClient.AccessToken);
                var folder = _client.NamespaceFolder();
                var file = LocalDropbox.ResolveFile(folder, exportArg.Path);
                if (file == null)
                    throw new ApiException<ExportError>(new ExportError("path", new LookupError("not_found")),
                        "path/not_found/ " + exportArg.Path);

                var bytes = File.ReadAllBytes(file);
                var hash = LocalDropbox.ContentHash(bytes);
                var name = Path.GetFileName(file);
                var extension = Path.GetExtension(file).TrimStart('.');
                var exportAs = string.IsNullOrEmpty(exportArg.ExportFormat) ? extension : exportArg.ExportFormat;
                var relative = LocalDropbox.RelativePath(folder, file);
                var metadata = new FileMetadata(name, LocalDropbox.IdOf(relative), (ulong)bytes.LongLength,
                    relative.ToLowerInvariant(), relative, hash, File.GetLastWriteTimeUtc(file), new ExportInfo(exportAs));
                var result = new ExportResult(new ExportMetadata(name, (ulong)bytes.LongLength, hash), metadata);
                return (IDownloadResponse<ExportResult>)new DownloadResponse<ExportResult>(result, bytes);
            });
        }
    }

    /// <summary>A download held in memory.</summary>
    internal sealed class DownloadResponse<T> : IDownloadResponse<T>
    {
        private byte[] _content;

        public DownloadResponse(T response, byte[] content)
        {
            Response = response;
            _content = content;
        }

        public T Response { get; }

        public Task<Stream> GetContentAsStreamAsync()
        {
            if (_content == null) throw new ObjectDisposedException(nameof(DownloadResponse<T>));
            return Task.FromResult<Stream>(new MemoryStream(_content, false));
        }

        public Task<byte[]> GetContentAsByteArrayAsync()
        {
            if (_content == null) throw new ObjectDisposedException(nameof(DownloadResponse<T>));
            return Task.FromResult((byte[])_content.Clone());
        }

        public void Dispose() { _content = null; }
    }
}
