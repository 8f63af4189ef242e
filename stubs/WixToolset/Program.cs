// Stand-in for the WiX toolset (heat.exe, candle.exe + light.exe through candleAndLight.cmd), which runs on
// Windows only. It takes the command lines CloudConfigBuildManager gives those tools:
//   heat dir <harvest folder> -cg <group> -dr <directory> -var <var> ... -d<Name>=<Value> ...
//     copies the files of the folder -dSourceDir names into the harvest folder and writes there a WiX
//     fragment (<group>.wxs) with one component per file and the -d values as defines;
//   candleAndLight <installer file> <project id> ... <source folder>
//     reads every .wxs of the source folder as XML (an ill-formed one fails the build, as candle does) and
//     writes the installer file as a zip package of the source folder (an MSI database cannot be written
//     here) with the .wixpdb beside it, as light does.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace WixToolset
{
    public static class Program
    {
        private static readonly XNamespace Wix = "http://schemas.microsoft.com/wix/2006/wi";

        public static int Main(string[] args)
        {
            try
            {
                if (args.Length > 1 && args[0] == "dir")
                {
                    Heat(args);
                    return 0;
                }
                if (args.Length > 2 && args[0] == "candleAndLight")
                {
                    CandleAndLight(args.Skip(1).ToArray());
                    return 0;
                }
                Console.Error.WriteLine("usage: heat dir <folder> [options] | candleAndLight <installer> <project> ... <source folder>");
                return 1;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("error: " + ex.Message);
                return 1;
            }
        }

        private static void Heat(string[] args)
        {
            string harvest = args[1];
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var defines = new List<KeyValuePair<string, string>>();
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i].StartsWith("-d") && args[i].Contains("="))
                {
                    int eq = args[i].IndexOf('=');
                    defines.Add(new KeyValuePair<string, string>(args[i].Substring(2, eq - 2), args[i].Substring(eq + 1)));
                }
                else if ((args[i] == "-cg" || args[i] == "-dr" || args[i] == "-var" || args[i] == "-o") && i + 1 < args.Length)
                {
                    options[args[i]] = args[++i];
                }
            }

            string source = defines.LastOrDefault(d => d.Key == "SourceDir").Value;
            if (string.IsNullOrEmpty(source) || !Directory.Exists(source))
            {
                throw new DirectoryNotFoundException($"The source directory '{source}' could not be found.");
            }

            Directory.CreateDirectory(harvest);
            string group = options.TryGetValue("-cg", out var cg) ? cg : "Harvested";
            string directory = options.TryGetValue("-dr", out var dr) ? dr : "INSTALLFOLDER";
            string variable = options.TryGetValue("-var", out var var) ? var : "var.SourceDir";
            var components = new List<XElement>();
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string relative = file.Substring(source.TrimEnd('/', '\\').Length + 1);
                string target = Path.Combine(harvest, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
                string id = "c" + components.Count;
                components.Add(new XElement(Wix + "Component", new XAttribute("Id", id), new XAttribute("Guid", Guid.NewGuid().ToString("B").ToUpperInvariant()),
                    new XElement(Wix + "File", new XAttribute("Id", "f" + components.Count), new XAttribute("KeyPath", "yes"),
                        new XAttribute("Source", $"$({variable})\\{relative.Replace('/', '\\')}"))));
            }

            var document = new XDocument(new XElement(Wix + "Wix",
                defines.Select(d => (object)new XProcessingInstruction("define", $"{d.Key}=\"{d.Value}\"")),
                new XElement(Wix + "Fragment",
                    new XElement(Wix + "DirectoryRef", new XAttribute("Id", directory), components),
                    new XElement(Wix + "ComponentGroup", new XAttribute("Id", group),
                        components.Select(c => new XElement(Wix + "ComponentRef", new XAttribute("Id", c.Attribute("Id").Value)))))));
            document.Save(Path.Combine(harvest, group + ".wxs"));
            Console.WriteLine($"heat: {components.Count} files harvested into {group}");
        }

        private static void CandleAndLight(string[] args)
        {
            string installer = args[0];
            string source = args[args.Length - 1];
            if (!Directory.Exists(source))
            {
                throw new DirectoryNotFoundException($"The source directory '{source}' could not be found.");
            }

            string[] sources = Directory.GetFiles(source, "*.wxs", SearchOption.TopDirectoryOnly);
            if (sources.Length == 0)
            {
                throw new FileNotFoundException($"No .wxs source in '{source}'.");
            }
            foreach (string wxs in sources)
            {
                try
                {
                    XDocument.Load(wxs);
                }
                catch (XmlException ex)
                {
                    throw new InvalidDataException($"{Path.GetFileName(wxs)}: {ex.Message}");
                }
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(installer)));
            if (File.Exists(installer))
            {
                File.Delete(installer);
            }
            ZipFile.CreateFromDirectory(source, installer);
            File.WriteAllLines(Path.ChangeExtension(installer, ".wixpdb"), sources.Select(Path.GetFileName));
            Console.WriteLine($"light: {installer} from {sources.Length} sources");
        }
    }
}
