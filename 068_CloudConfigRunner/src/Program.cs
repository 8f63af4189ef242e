/*
 * Launches a 32- or 64-bit wrapper executable from the runner's own directory: 32-bit when the OS
 * is not 64-bit or GetOutlookBitness returns "x86", otherwise 64-bit. Main logs and returns if
 * that file is absent.
 */
using System;
using System.Diagnostics;
using System.IO;

using NLog;

namespace CloudConfig.Runner {
    public class Program {
        private static readonly Logger _logger = LogManager.GetLogger("CloudConfig.Runner");

        public static void Main(string[] args) {
            try {
                bool runAs32Bit = false;
                if (!Common.CheckVersion.IsOS64Bit()) {
                    runAs32Bit = true;
                } else {
                    if (Common.CheckVersion.GetOutlookBitness() == "x86") {
                        runAs32Bit = true;
                    }
                    _logger.Debug("IsRunAs32Process={0}", runAs32Bit);
                }

                string wrapperPath = Path.Combine(GetBinDirectoryPath(), runAs32Bit ? "CloudConfig.Wrapper32.exe" : "CloudConfig.Wrapper64.exe");

                if(!File.Exists(wrapperPath)) {
                    _logger.Error("Wrapper file '{0}' not found", wrapperPath);
                    return;
                }

                _logger.Debug("Execute wrapper '{0}'", wrapperPath);

                // Process.Start does not wait for the wrapper, so the runner exits right after
                // launching it.
                Process.Start(new ProcessStartInfo(wrapperPath));
                _logger.Debug("Exit form runner");

            } catch(Exception ex) {
                // Any failure, including DirectoryNotFoundException from GetBinDirectoryPath, is
                // written to console and log, and Main still returns normally.
                Console.WriteLine(ex);
                _logger.Error(ex);
            }
        }

        private static string GetBinDirectoryPath() {
            // CodeBase is a file URI, so a '#' in the path lands in Fragment and is appended back;
            // UnescapeDataString turns escapes such as %20 into spaces.
            var uriBuilder = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            string binDir = Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path + uriBuilder.Fragment));

            if (String.IsNullOrEmpty(binDir)) {
                throw new DirectoryNotFoundException("Directory not found");
            }

            return binDir;
        }
    }
}
