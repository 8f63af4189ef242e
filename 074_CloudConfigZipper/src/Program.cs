/*
 * Command-line tool that, with mode=zip, packs a fixed list of installer and application files
 * into CloudConfig.Install.zip, or, with mode=unzip, extracts a named archive into a destination
 * folder. Main reads name=value arguments, strips each value with ExtractValueParameter, fills a
 * ZipParameters or UnzipParameters holder and passes it to Zip or Unzip. Arguments may come in any
 * order, and only the first one with a given prefix counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ionic.Zip;
using System.IO;

namespace CloudConfig.Zipper
{
    public class Program
    {
        private static void Main(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                Console.WriteLine("No arguments passsed.");
                return;
            }
            // Only the prefix is matched here. The full argument is then compared with case
            // ignored, so MODE=ZIP works but "mode = zip" does not. With no mode argument, mode is
            // null, neither branch runs, and only "Completed" is printed.
            var mode = args.FirstOrDefault(m => m.StartsWith("mode", StringComparison.OrdinalIgnoreCase));
            if (string.Compare(mode, "mode=zip", StringComparison.OrdinalIgnoreCase) == 0)
            {
                var zipParameters = new ZipParameters();
                // Any argument starting with wixfolder is taken, with or without "=" after it. If
                // none is given, the run stops with an ArgumentException before any file is
                // listed.
                var wixFolder = args.FirstOrDefault(m => m.StartsWith("wixfolder", StringComparison.OrdinalIgnoreCase));
                if (string.IsNullOrEmpty(wixFolder))
                {
                    throw new ArgumentException("WixFolder is empty");
                }
                // For example, wixfolder="C:\wix" becomes C:\wix.
                wixFolder = ExtractValueParameter(wixFolder);
                Console.WriteLine("WixFolder={0}", wixFolder);
                zipParameters.Files = new List<string>();
                zipParameters.Files.Add(Path.Combine(wixFolder, "ExitInstallDialog.wxs"));
                zipParameters.Files.Add(Path.Combine(wixFolder, "InstallDirectoryDialog.wxs"));
                zipParameters.Files.Add(Path.Combine(wixFolder, "Product.wxs"));

                var cloudConfigFolder = args.FirstOrDefault(m => m.StartsWith("cloudconfigfolder", StringComparison.OrdinalIgnoreCase));
                if (string.IsNullOrEmpty(cloudConfigFolder))
                {
                    throw new ArgumentException("CloudConfigFolder is empty");
                }
                cloudConfigFolder = ExtractValueParameter(cloudConfigFolder);
                Console.WriteLine("CloudConfigFolder={0}", cloudConfigFolder);
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "CredentialManagement.dll"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "Interop.Redemption.dll"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "Interop.ProfMan.dll"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "Microsoft.Exchange.WebServices.dll"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "Newtonsoft.Json.dll"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "ProfMan.dll"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "ProfMan64.dll"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "Redemption.dll"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "Redemption64.dll"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "stdole.dll"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "RestSharp.dll"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "System.Threading.dll"));
                // Path.Combine keeps the Resources subfolder in the source path, so these files
                // are read from cloudConfigFolder\Resources.
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, @"Resources\melvevia.ico"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, @"Resources\294.gif"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, @"Resources\installer_banner.bmp"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, @"Resources\installer_splash.bmp"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, @"Resources\EULA.rtf"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "OutlookConfig.exe"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "OutlookConfig.exe.config"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "CloudConfig.Common.dll"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "NLog.dll"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "NLog.config"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "CloudConfig.Runner.exe"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "CloudConfig.Wrapper32.exe"));
                zipParameters.Files.Add(Path.Combine(cloudConfigFolder, "CloudConfig.Wrapper64.exe"));
                // This is a relative name, so the archive is written to the current working
                // directory.
                zipParameters.ZipFile = "CloudConfig.Install.zip";
                Zip(zipParameters);
            }
            else if (string.Compare(mode, "mode=unzip", StringComparison.OrdinalIgnoreCase) == 0)
            {
                var unzipParameters = new UnzipParameters();
                // Unlike the zip branch, this prefix includes the "=" sign and no empty check
                // comes first.
                var zipFile = args.FirstOrDefault(m => m.StartsWith("zipfile=", StringComparison.OrdinalIgnoreCase));
                unzipParameters.ZipFile = ExtractValueParameter(zipFile);
                var unzipDestination = args.FirstOrDefault(m => m.StartsWith("unzipdestination=", StringComparison.OrdinalIgnoreCase));
                unzipParameters.UnzipDestination = ExtractValueParameter(unzipDestination);
                Unzip(unzipParameters);
            }
            Console.WriteLine("Completed");
        }

        /// <summary>
        /// Returns the text after the first "=" and removes double quotes from both ends. When
        /// there is no "=", IndexOf gives -1, the substring starts at 0 and the whole argument is
        /// kept, e.g. abc stays abc.
        /// </summary>
        private static string ExtractValueParameter(string parameter)
        {
            return parameter.Substring(parameter.IndexOf('=') + 1).Trim(new char[] { '"', '"' });
        }

        private static void Zip(ZipParameters parameters)
        {
            using (var zipFile = new ZipFile())
            {
                // An empty archive path puts every file at the archive root, so the Resources
                // files are stored there too. Each listed file must exist when it is added.
                zipFile.AddFiles(parameters.Files, String.Empty);
                // The ZipFile is disposed only after Save has written the archive.
                zipFile.Save(parameters.ZipFile);
            }
        }

        private static void Unzip(UnzipParameters parameters)
        {
            using (var zipFile = ZipFile.Read(parameters.ZipFile))
            {
                // All entries are written under UnzipDestination, keeping the folder paths stored
                // in the archive.
                zipFile.ExtractAll(parameters.UnzipDestination);
            }
        }
    }

    /// <summary>
    /// Holds the archive name and the full source paths. Main builds Files before calling Zip.
    /// </summary>
    class ZipParameters
    {
        public string ZipFile { get; set; }
        public List<string> Files { get; set; }
    }

    /// <summary>
    /// Holds the archive to read and the folder that Unzip extracts into.
    /// </summary>
    class UnzipParameters
    {
        public string ZipFile { get; set; }
        public string UnzipDestination { get; set; }
    }
}
