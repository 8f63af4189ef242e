// Stand-in for the Dropbox.Api library: the arguments that describe how an uploaded file is
// committed (held by the callers between the upload and its commit).
using System;
using System.Collections.Generic;
using System.Linq;
using Dropbox.Api.FileProperties;

namespace Dropbox.Api.Files
{
    /// <summary>What to do when the target path exists.</summary>
    public abstract class WriteMode
    {
        public bool IsAdd => this is Add;
        public bool IsOverwrite => this is Overwrite;
        public bool IsUpdate => this is Update;

        public sealed class Add : WriteMode { public static readonly Add Instance = new Add(); }

        public sealed class Overwrite : WriteMode { public static readonly Overwrite Instance = new Overwrite(); }

        /// <summary>Overwrite only the given revision.</summary>
        public sealed class Update : WriteMode
        {
            public Update(string value) { Value = value; }

            public string Value { get; }
        }
    }

    /// <summary>An upload session and how many bytes it holds.</summary>
    public sealed class UploadSessionCursor
    {
        public UploadSessionCursor(string sessionId, ulong offset)
        {
            SessionId = sessionId ?? throw new ArgumentNullException(nameof(sessionId));
            Offset = offset;
        }

        public string SessionId { get; }

        public ulong Offset { get; }
    }

    /// <summary>Where and how an uploaded file is saved.</summary>
    public sealed class CommitInfo
    {
        public CommitInfo(string path, WriteMode mode = null, bool autorename = false, DateTime? clientModified = null,
            bool mute = false, IEnumerable<PropertyGroup> propertyGroups = null, bool strictConflict = false)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
            Mode = mode ?? WriteMode.Add.Instance;
            Autorename = autorename;
            ClientModified = clientModified;
            Mute = mute;
            PropertyGroups = propertyGroups?.ToList();
            StrictConflict = strictConflict;
        }

        public string Path { get; }
        public WriteMode Mode { get; }
        public bool Autorename { get; }
        public DateTime? ClientModified { get; }
        public bool Mute { get; }
        public IList<PropertyGroup> PropertyGroups { get; }
        public bool StrictConflict { get; }
    }

    /// <summary>Finishing an upload session: its cursor and the commit.</summary>
    public sealed class UploadSessionFinishArg
    {
        public UploadSessionFinishArg(UploadSessionCursor cursor, CommitInfo commit)
        {
            Cursor = cursor ?? throw new ArgumentNullException(nameof(cursor));
            Commit = commit ?? throw new ArgumentNullException(nameof(commit));
        }

        public UploadSessionCursor Cursor { get; }

        public CommitInfo Commit { get; }
    }
}
