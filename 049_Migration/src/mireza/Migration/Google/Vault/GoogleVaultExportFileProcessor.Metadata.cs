using mireza.Migration.Core;
using System.Collections.Generic;
using System.Text.Json;

namespace mireza.Migration.Google.Vault;

/// <summary>
/// The Drive metadata of a Vault export (its metadata.xml) cached per exported file.
/// </summary>
public partial class GoogleVaultExportFileProcessor
{
    /// <summary>
    /// Caches one VaultDriveMetadata (JSON) per file of each document, keyed by the file's name in
    /// the export archive, which is how GoogleVaultDocumentExporter reads it back. Inserts go in
    /// batches of 10000, as for the mail metadata.
    /// </summary>
    private void AddSqlDocumentMetaDataToList(IEnumerable<Document> documents)
    {
        var objectCaches = new List<InternalObjectCache>();

        foreach (var document in documents)
        {
            if (document?.Files == null)
            {
                continue;
            }

            var tags = document.Tags ?? new Tag[0];
            foreach (var file in document.Files)
            {
                if (string.IsNullOrEmpty(file?.ExternalFile?.FileName))
                {
                    continue;
                }

                var metaData = new VaultDriveMetadata
                {
                    DocId = document.DocID,
                    Hash = file.ExternalFile.Hash,
                    Title = cleanLabels(tags, GoogleVaultConstants.TAG_TITLE, false),
                    Author = cleanLabels(tags, GoogleVaultConstants.TAG_AUTHOR, false),
                    Collaborators = cleanLabels(tags, GoogleVaultConstants.TAG_COLLABORATORS, false),
                    Viewers = cleanLabels(tags, GoogleVaultConstants.TAG_VIEWERS, false),
                    DateCreated = cleanLabels(tags, GoogleVaultConstants.TAG_DATECREATED, false),
                    DateModified = cleanLabels(tags, GoogleVaultConstants.TAG_DATEMODIFIED, false),
                    Labels = cleanLabels(tags, GoogleVaultConstants.TAG_LABELS, true),
                };

                objectCaches.Add(exportFileProcessorCommon.CreateObjectCache(file.ExternalFile.FileName, JsonSerializer.Serialize(metaData)));

                if (objectCaches.Count == 10000)
                {
                    exportFileProcessorCommon.BulkInsertCachedObjects(objectCaches);
                    objectCaches.Clear();
                }
            }
        }

        if (objectCaches.Count > 0)
        {
            exportFileProcessorCommon.BulkInsertCachedObjects(objectCaches);
        }
    }
}
