using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using NLog;
using mireza.Common;
using mireza.Migration.Core;

namespace mireza.Migration.Dropbox
{
  /// <summary>
  /// Checks whether documents can be imported and sanitises file and folder names for Dropbox.
  /// </summary>
  public class DropboxPathValidator : PathValidator
  {
    public DropboxPathValidator(Configuration configuration)
    {
      // The excluded-extension set is static, so every instance adds its configuration's
      // extensions to one shared set that is never cleared.
      configuration.ExcludedAttachmentExtensions.ForEach(e => _prePopulatedExcludedExtensions.Add(e));
    }

    /// <summary>
    /// Each of these characters is replaced with '_' in folder names.
    /// </summary>
    private static readonly char[] _invalidChars = { '\"', '*', ':', '<', '>', '?', '/', '\\', '|' };

    /// <summary>
    ///   Contains a list of file extensions that will not be imported.
    /// </summary>
    private static readonly HashSet<string> _prePopulatedExcludedExtensions = new HashSet<string>();

    /// <summary>
    ///   Checks whether the document can be imported by size, extension and name.
    /// </summary>
    public static bool IsValidFile(InternalDocument document, Configuration configuration, 
      out string message)
    {
      message = null;

      if (!IsValidSizeForImport(document))
      {
        message = "The provided file is has exceeded current support file size for import";
        return false;
      }

      if (!ValidExtension(document.FileName, configuration))
      {
        message = StringUtil.GetExtensionSafe(document.FileName) + " file is not a compatible document type";
        return false;
      }

      // check root folder edge cases 
      if (_nonAssignableFileFolderErrors.Contains(document.FileName))
      {
        message = "File / Folder name is " + document.FileName + " is a root Google Doc reference.";
        return false;
      }

      return true;
    }

    private static readonly List<string> _nonAssignableFileFolderErrors = new List<string>()
    {
      "My Drive", "Trash", "Computers", "Computers shared with me", "Shared Drives", "Shared Drive"
    };

    /// <summary>
    ///   Validates folder name according to known rules
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public static string ValidateFolder(string item)
    {
      // trim string terminator
      item = item.Trim('/');

      // removing invalid chars
      item = ReplaceInvalidCharacters(item);

      return item;
    }

    public static bool ValidExtension(string fileName, Configuration configuration)
    {
      string extension = StringUtil.GetExtensionSafe(fileName);

      // The extension already carries a leading dot, as the stored extensions do.
      if (_prePopulatedExcludedExtensions.Contains(extension))
      {
        return false;
      }
      
      return true;
    }

    /// <summary>
    ///   Sanitizes the file name while keeping its extension
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    private static string ValidateFileName(string fileName)
    {
      // An empty name is returned unchanged.
      if (fileName.Length > 0)
      {

        // we need to extract the extension in order not to sanitize it :(
        string extension = StringUtil.GetExtensionSafe(fileName);
        fileName = fileName.GetFileNameWithoutExtensionSafe();
        fileName = fileName.RemoveInvalidFileFolderNameChars().RemoveCharacterLiterals().ReplaceNonPrintableCharacters('_');

        fileName += extension;
      }

      return fileName;
    }

    /// <summary>
    ///   Public Interface method to validate item
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public override string ValidateItem(string item)
    {
      // _isFolder comes from the base class and chooses between folder and file rules.
      if (_isFolder)
      {
        return ValidateFolder(item);
      }

      return ValidateFileName(item);
    }

    private static string ReplaceInvalidCharacters(string item)
    {
      string returnItem = item;

      // replacing invalid chars
      Array.ForEach(_invalidChars, e =>
      {
        returnItem = returnItem.Replace(e.ToString(), "_");
      });

      // Trailing whitespace is removed after the replacements, so "a/b " becomes "a_b".
      returnItem = returnItem.TrimEnd();

      return returnItem;
    }

    /// <summary>
    /// Folders always pass; a file passes only when its size is at most FileSize.BYTES_350MB.
    /// </summary>
    private static bool IsValidSizeForImport(InternalDocument item)
    {
      // items greater than 350MB are not imported
      if (!item.IsFolder && item.FileSize > FileSize.BYTES_350MB)
      {
        return false;
      }

      return true;
    }
  }
}
