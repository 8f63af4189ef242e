/*
 * Collects installer diagnostics into one zip archive. DumpRegistry writes every value of an
 * installation registry key to a log file in the log folder, masking passwords in four
 * connection-string values; GenerateReport zips files from the log folder and sql*.* files from
 * the temp folder written after a cutoff just before this object was created. The log folder path
 * doubles as the archive name's prefix, so the zip lands beside the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;

namespace PoweredBy.BA.Helpers;

public class LogReport
{
	private readonly string _logSourcePath;
	private readonly string _logDestinationPath;
	private readonly DateTime _starTime;
	private readonly Regex _hidePasswordInConnectionStringRegex;
	private readonly Regex _hidePasswordInConnectionStringPostgreRegex;

	public LogReport(string logSourcePath)
	{
		this._starTime = DateTime.Now;
		this._logSourcePath = logSourcePath;
		// E.g. a source of 'C:\Logs\Setup' gives 'C:\Logs\Setup_yyyyMMdd_HHmmss.zip', stamped with
		// the construction time.
		this._logDestinationPath = $"{this._logSourcePath}_{this._starTime:yyyyMMdd_HHmmss}";
		ReportPath = $"{this._logDestinationPath}.zip";
		// The greedy (.+) runs to the last ";Connection" in the value. Everything before it is
		// masked, so a password containing that word is still hidden. The second masks a quoted
		// value whole, else the value up to the next ";", wherever the Password key appears.
		this._hidePasswordInConnectionStringRegex = new Regex("Password=(.+);Connection");
		this._hidePasswordInConnectionStringPostgreRegex = Model.PostgrePasswordRegex;
	}

	public string ReportPath { get; private set; }

	public void DumpRegistry(string fileName)
	{
		bool IsSensitive(string name) =>
			name == "DB" ||
			name == "LocalDB" ||
			name == "PostgreDB" ||
			name == "PostgreLocalDB";

		var logFileName = $"{fileName}_{DateTime.Now:yyyyMMddHHmmss_ffff}.log";
		using (var registryDumpFile = File.CreateText(Path.Combine(this._logSourcePath, logFileName)))
		{
			var regkey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\RenriRex\Installation");
			if (regkey is not null)
			{
				var names = regkey.GetValueNames();
				foreach (var name in names)
				{
					var value = regkey.GetValue(name);
					if (IsSensitive(name) && value is string)
					{
						// At most one match of the first pattern is replaced before the second
						// pattern runs on the result.
						value = _hidePasswordInConnectionStringRegex.Replace(value.ToString(), "Password=*****;Connection", 1);
						value = _hidePasswordInConnectionStringPostgreRegex.Replace(value.ToString(), "Password=*****");
					}

					registryDumpFile.WriteLine("{0}: {1}", name, value ?? "{NULL}");
				}

				regkey.Close();
			}
			else
			{
				registryDumpFile.WriteLine("'{0}' not found.", @"SOFTWARE\RenriRex\Installation");
			}
		}
	}

	public void GenerateReport()
	{
		// The cutoff is 15 seconds before construction, so older files, such as logs from earlier
		// runs, are left out.
		var intervalPath = this._starTime.AddSeconds(-15);
		var logFile = Directory.GetFiles(this._logSourcePath);
		var logSqlFiles = Directory.GetFiles(Path.GetTempPath(), "sql*.*");
		var files = logFile.Union(logSqlFiles);
		// With no candidate files no archive is created.
		if (!files.Any())
		{
			return;
		}

		Stream fileStream = new FileStream(ReportPath, FileMode.OpenOrCreate, FileAccess.Write);
		using (var zipStream = new ZipOutputStream(fileStream))
		{
			zipStream.SetLevel(5);
			foreach (var file in files)
			{
				var lastWriteTime = File.GetLastWriteTime(file);
				if (intervalPath < lastWriteTime)
				{
					var entry = new ZipEntry(Path.GetFileName(file));
					zipStream.PutNextEntry(entry);

					// FileShare.ReadWrite lets files still held open for writing be copied.
					using (Stream logStream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						logStream.CopyTo(zipStream);
					}
				}
			}
		}
	}
}
