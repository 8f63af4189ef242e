using System;
using NLog;

namespace mireza.Common
{
	static public class SafeFileUtils
	{
		private static readonly Logger _logger = LogManager.GetLogger("SafeFileUtils");

		static public void RemoveFileSafe(string filePath) {
			// Null, empty or blank paths are ignored without logging.
			if(string.IsNullOrWhiteSpace(filePath)) {
				return;
			}

			try {
				_logger.Trace("Remove file: " + filePath);
				// Only FileNotFoundException is swallowed; any other failure reaches the caller.
				Pri.LongPath.File.Delete(filePath);
			} catch(System.IO.FileNotFoundException exception) {
				//if file doesn't exist on disk, simply consume this exception since no further action is required.
				_logger.Trace(exception, "Remove, File not found: " + filePath);
			}
		}

		/// <summary>
		/// Remove the file by calling the <see cref="M:FileInfo.Delete()"/> method.
		/// </summary>
		/// <param name="file"><see cref="FileInfo"/> to delete.</param>
		/// <returns><c>true</c> if the file deleted correctly.</returns>
		static public bool RemoveFileInfoSafe(Pri.LongPath.FileInfo file) {
			// A null argument throws, but any failure during the delete is logged and reported as
			// false.
			ThrowIf.Argument.IsNull(file, "file");

			var result = false;;
			// Set before the try so the error log has a value even if FullName throws.
			var fileName = string.Empty;
			
			try {
				fileName = file.FullName;
				_logger.Debug("Delete file " + fileName);
				file.Delete();
	
				result = true;
			} catch(Exception ex){
				_logger.Error(ex, "Unable to remove file: " + fileName);
			}

			return result;
		}
	}
}
