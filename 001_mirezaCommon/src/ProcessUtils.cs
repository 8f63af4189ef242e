using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace mireza.Common
{
	public class ProcessUtils
	{
		public ProcessUtils() { }
		
		/// <summary>
		/// Resolves processName against this assembly's folder, not the current directory.
		/// </summary>
		public static Process CreateProcess(string processName, Dictionary<string, string> argumentList) {
			string currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			Process process = getLauncherProcess(argumentList);
			// processName should be a bare file name or a path relative to that folder; joined with
			// the platform's separator (a "\\" join makes Mono take the wrong folder as the child's base).
			process.StartInfo.FileName = Path.Combine(currentFolder, processName);
			
			return process;
		}
		
		/// <summary>
		/// Like CreateProcess, but each pair goes to the child as an environment variable instead of
		/// the command line.
		/// </summary>
		public static Process CreateProcessWithEnvironmentVariables(string processName, Dictionary<string, string> environmentVariables) {
			Process process = CreateProcess(processName, null);
			process.StartInfo.UseShellExecute = false;
			foreach (var variable in environmentVariables ?? new Dictionary<string, string>()) {
				process.StartInfo.EnvironmentVariables[variable.Key] = variable.Value;
			}

			return process;
		}

		/// <summary>
		/// Starts processName from installationFolder, which is also the child's working directory.
		/// </summary>
		public static Process CreateProcessWithPath(string installationFolder, string processName, Dictionary<string, string> argumentList) {
			Process process = getLauncherProcess(argumentList);
			process.StartInfo.FileName = Path.Combine(installationFolder, processName);
			process.StartInfo.WorkingDirectory = installationFolder;
			process.StartInfo.UseShellExecute = false;

			return process;
		}

		/// <summary>
		/// processName is used as given; only the child's working directory is set to this
		/// assembly's folder.
		/// </summary>
		public static Process CreateProcessWithWorkingDirectorySet(string processName, Dictionary<string, string> argumentList) {
			string currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

			Process process = getLauncherProcess(argumentList);
			process.StartInfo.FileName = processName;
			/* use current/executing folder as current/working folder for child process(es) */
			process.StartInfo.WorkingDirectory = currentFolder;
			// CreateNoWindow only takes effect when UseShellExecute is false.
			process.StartInfo.UseShellExecute = false;

			return process;
		}
		
		/// <summary>
		/// Builds a leading space then "/key:"value"" per entry, in dictionary order; a null value
		/// gives a bare "/key". Example: {a:"x y", b:null} gives ` /a:"x y" /b`.
		/// </summary>
		private static Process getLauncherProcess(Dictionary<string, string> argumentList) {
			Process process = new Process();
			process.StartInfo.CreateNoWindow = true;
			
			if(argumentList != null && argumentList.Count > 0) {
				StringBuilder arguments = new StringBuilder();
				
				const string space = " ";
				
				foreach(string argument in argumentList.Keys) {
					arguments.Append(space);
					arguments.Append(string.Format("/{0}", argument));
					
					if(argumentList[argument] != null) {
						arguments.Append(string.Format(":\"{0}\"", escapeArgumentValue(argumentList[argument])));
					}
				}
				
				process.StartInfo.Arguments = arguments.ToString();
			}
			
			return process;
		}
		
		/* escapes quotes and the backslashes before them so a value stays one quoted argument */
		private static string escapeArgumentValue(string value) {
			StringBuilder escaped = new StringBuilder();
			int backslashes = 0;
			
			foreach(char c in value) {
				if(c == '\\') {
					backslashes++;
					continue;
				}
				
				if(c == '"') {
					// Each backslash before a quote is doubled, and one more escapes the quote
					// itself.
					escaped.Append('\\', backslashes * 2 + 1);
				} else {
					escaped.Append('\\', backslashes);
				}
				
				backslashes = 0;
				escaped.Append(c);
			}
			
			// Trailing backslashes are doubled so the closing quote added by the caller is not
			// escaped.
			escaped.Append('\\', backslashes * 2);
			
			return escaped.ToString();
		}
		
		/// <summary>
		/// Every exception is swallowed, so the caller gets no signal whether the start worked.
		/// </summary>
		public static void StartSimpleProcess(string fileName) {
			try {
				Process.Start(fileName);
			} catch { }
		}
	}
}
