using System;

namespace mireza.Migration.SharePoint.MigrationApi
{
    /// <summary>One version of a document failed; <see cref="DocumentId"/> is the record id of that version.</summary>
    [Serializable]
    public class SharePointVersionException : Exception
    {
        public SharePointVersionException(string documentId, string message, Exception innerException)
            : base(message, innerException)
        {
            DocumentId = documentId;
        }

        public string DocumentId { get; }
    }

    /// <summary>Status and log texts of a Migration API import.</summary>
    internal static class StaticMessages
    {
        public const string SharePointOnlineCreateLibrary = "{0}: preparing the document library of {1}";
        public const string StatusInfraBuild = "Preparing the Migration API containers and queue";
        public const string DocsImportStarted = "Importing documents of ";
        public const string DocsCommittingLast = "Committing the last documents of ";
    }
}
