/*
 * Processes one Vault zip entry into user statistics, optionally with a database handle; the
 * exporter is disposable.
 */
using System;
using mireza.Common;
using mireza.Migration.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace mireza.Migration.Google.Vault
{
  public interface IGoogleVaultDocumentExporter : IDisposable
  {
    bool ProcessDocument(ZipEntry entry, IUserStatistics statistics, IDbAccess dbAccess = null);
  }
}
