/*
 * Mutable holder for the result of processing a Vault export: the archive stream, a temporary
 * folder path, whether item metadata was found, and the parsed CSV results and errors. It only
 * keeps a reference to the stream and never disposes it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace mireza.Migration.Google.Vault
{
  public class ProcessedExportInfo
  {
    private Stream _archiveStream;
    private string _exportFolderPath;
    private bool _hasItemMetaData;
    private List<ExportCSVResult> _csvResults;
    private List<ExportCSVError> _csvErrors;

    /// <summary>
    /// Starts both lists empty so that HasContent and callers can enumerate them without null
    /// checks.
    /// </summary>
    public ProcessedExportInfo()
    {
        _csvResults = new List<ExportCSVResult>();
        _csvErrors = new List<ExportCSVError>();
    }

    public Stream ArchiveStream
    {
      get { return _archiveStream; }
      set { _archiveStream = value; }
    }

    public string TempExportFolderPath
    {
      get { return _exportFolderPath; }
      set { _exportFolderPath = value; }
    }

    public bool HasItemMetaData
    {
      get { return _hasItemMetaData; }
      set { _hasItemMetaData = value; }
    }

    public List<ExportCSVResult> CSVResults
    {
      get { return _csvResults; }
      set { _csvResults = value; }
    }

    public List<ExportCSVError> CSVErrors
    {
      get { return _csvErrors; }
      set { _csvErrors = value; }
    }

    /// <summary>
    /// True only when some CSV result has Count above zero and item metadata was seen; a fresh
    /// instance returns false, and setting CSVResults to null makes Any throw.
    /// </summary>
    public bool HasContent()
    {
      return CSVResults.Any(e => e.Count > 0) && HasItemMetaData;
    }
    
  }

}
