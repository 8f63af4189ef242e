/*
 * Adds a loopback entry for a fixed host name to the Windows hosts file without blocking the
 * caller. The edit happens on a copy in the temp folder: the hosts file is copied out, the entry
 * is appended to the copy only if no line equals it, the copy goes back only when it changed, and
 * the temp file is removed. The sequence runs under a retrier, and an exception escaping it is
 * reported through the Error event.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using mireza.Common;
using PoweredBy.Common.Extensions;

namespace PoweredBy.BA.Helpers
{
	internal class HostFileHelper
	{
		public class HostErrorEventArgs : EventArgs
		{
			public HostErrorEventArgs(Exception exception, string hostEntry, string hostFile)
			{
				HostEntry = hostEntry;
				HostFile = hostFile;
				Exception = exception;
			}

			public string HostEntry { get; private set; }

			public string HostFile { get; private set; }

			public Exception Exception { get; private set; }
		}

		public event EventHandler<HostErrorEventArgs> Error;
		public const string HOSTNAME = "appserver.example";

		public void RegisterThisMachine()
		{
			RegisterHostAsync(string.Format("127.0.0.1 {0}", HOSTNAME)).NoWaiting();
		}

		private async Task RegisterHostAsync(string entry)
		{
			var hostFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), $"drivers{Path.DirectorySeparatorChar}etc{Path.DirectorySeparatorChar}hosts");
			// A GUID name keeps each temp copy apart from other files in the temp folder.
			var tempHostFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			try
			{
				await _retrier.ExecuteAsync(() => RegisterHostInternalAsync(entry, hostFilePath, tempHostFilePath), "Set Hosts File");
			}
			catch (Exception ex)
			{
				new HostErrorEventArgs(ex, entry, hostFilePath).Raise(this, ref Error);
			}
		}

		private static async Task RegisterHostInternalAsync(string entry, string hostFilePath, string tempHostFilePath)
		{
			await CopyFileAsync(hostFilePath, tempHostFilePath);
			// False means the entry was appended to the copy, so only then is the real hosts file
			// overwritten.
			if (!(await EnsureHostEntryExists(entry, tempHostFilePath)))
			{
				await CopyFileAsync(tempHostFilePath, hostFilePath);
			}

			await DeleteFileAsync(tempHostFilePath);
		}

		private static async Task<bool> EnsureHostEntryExists(string entry, string hostFilePath)
		{
			var hostEntryExists = false;
			using (var fs = new FileStream(hostFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 4096, FileOptions.Asynchronous | FileOptions.SequentialScan))
			{
				using (var reader = new StreamReader(fs))
				{
					string line = null;
					while ((line = await reader.ReadLineAsync()) != null)
					{
						// Whole-line ordinal match, so the same entry with extra spaces or a
						// trailing comment counts as absent.
						if (line.Equals(entry))
						{
							hostEntryExists = true;
							break;
						}
					}

					if (!hostEntryExists)
					{
						// The reader has consumed the file, so the writer appends at its end; the
						// leading newline keeps the entry off a last line with no line break.
						using (var writer = new StreamWriter(fs))
						{
							await writer.WriteLineAsync(Environment.NewLine + entry);
						}
					}
				}
			}

			return hostEntryExists;
		}

		public static async Task CopyFileAsync(string sourceFile, string destinationFile)
		{
			using (var sourceStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.SequentialScan | FileOptions.Asynchronous))
			{
				using (var destinationStream = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.SequentialScan | FileOptions.Asynchronous))
				{
					await sourceStream.CopyToAsync(destinationStream);
				}
			}
		}

		private static async Task DeleteFileAsync(string file)
		{
			// Truncate empties the file first; FileShare.Delete lets File.Delete succeed while
			// this handle is open.
			using (var stream = new FileStream(file, FileMode.Truncate, FileAccess.Write, FileShare.Delete, 4096, true))
			{
				await stream.FlushAsync();
				File.Delete(file);
			}
		}

		private readonly IRetryExecuter _retrier = new RetryExecuterBase(new RetryExecuterManualConfiguration(10, 250, 10000));
	}
}
