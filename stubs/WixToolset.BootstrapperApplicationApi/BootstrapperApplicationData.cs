// Stand-in for the Burn engine's API (WixToolset.BootstrapperApplicationApi): the bundle's manifest,
// BootstrapperApplicationData.xml, laid beside the bootstrapper application. It names the bundle
// (WixBundleProperties/@DisplayName) and its packages (WixPackageProperties/@Package, in order).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace WixToolset.BootstrapperApplicationApi
{
    public class BootstrapperApplicationData
    {
        public const string ManifestFileName = "BootstrapperApplicationData.xml";

        /// <summary>Reads the manifest beside the running application, if there is one.</summary>
        public BootstrapperApplicationData()
            : this(Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? typeof(BootstrapperApplicationData).Assembly.Location))
        {
        }

        public BootstrapperApplicationData(string folder)
        {
            var path = Path.Combine(folder ?? string.Empty, ManifestFileName);
            var name = Assembly.GetEntryAssembly()?.GetName().Name ?? "Bundle";
            var packages = new List<string>();
            if (File.Exists(path))
            {
                var root = XDocument.Load(path).Root;
                var bundle = root?.Elements().FirstOrDefault(e => e.Name.LocalName == "WixBundleProperties");
                name = (string)bundle?.Attribute("DisplayName") ?? name;
                packages.AddRange(root?.Elements().Where(e => e.Name.LocalName == "WixPackageProperties")
                                      .Select(e => (string)e.Attribute("Package"))
                                      .Where(id => !string.IsNullOrEmpty(id)) ?? Enumerable.Empty<string>());
                ManifestFound = true;
            }

            Bundle = new BundleData(name);
            Packages = packages;
        }

        public bool ManifestFound { get; }

        public IBundleInfo Bundle { get; }

        /// <summary>The package ids, in the order that apply runs them.</summary>
        public IReadOnlyList<string> Packages { get; }

        private class BundleData : IBundleInfo
        {
            public BundleData(string name) { Name = name; }
            public string Name { get; }
        }
    }
}
