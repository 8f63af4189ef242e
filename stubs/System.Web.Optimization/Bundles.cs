// Stand-in for System.Web.Optimization (Microsoft.AspNet.Web.Optimization): bundles of script or
// style files under one virtual path ("~/bundles/x"), the global BundleTable, and BundleModule, which
// serves a bundle's path with the content of its files (in the order they were included, each passed
// through its item transforms).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace System.Web.Optimization
{
    public interface IItemTransform
    {
        string Process(string includedVirtualPath, string input);
    }

    public class Bundle
    {
        private readonly List<KeyValuePair<string, IItemTransform[]>> _items = new List<KeyValuePair<string, IItemTransform[]>>();

        public Bundle(string virtualPath) : this(virtualPath, "text/plain")
        {
        }

        protected Bundle(string virtualPath, string contentType)
        {
            Path = virtualPath;
            ContentType = contentType;
        }

        public string Path { get; }

        public string ContentType { get; }

        public IEnumerable<string> Items => _items.Select(i => i.Key);

        public virtual Bundle Include(params string[] virtualPaths)
        {
            foreach (var path in virtualPaths ?? new string[0]) _items.Add(new KeyValuePair<string, IItemTransform[]>(path, new IItemTransform[0]));
            return this;
        }

        public virtual Bundle Include(string virtualPath, params IItemTransform[] transforms)
        {
            _items.Add(new KeyValuePair<string, IItemTransform[]>(virtualPath, transforms ?? new IItemTransform[0]));
            return this;
        }

        /// <summary>The content of the included files that exist, joined in order (a "{version}" or "*" in a file name matches any).</summary>
        public virtual string GenerateContent(Func<string, string> mapPath)
        {
            var content = new StringBuilder();
            foreach (var item in _items.Where(i => !string.IsNullOrEmpty(i.Key)))
            {
                foreach (var file in Resolve(item.Key, mapPath))
                {
                    var text = File.ReadAllText(file);
                    foreach (var transform in item.Value) text = transform.Process(item.Key, text);
                    content.Append(text).Append(ContentType == "text/javascript" ? ";\n" : "\n");
                }
            }
            return content.ToString();
        }

        private static IEnumerable<string> Resolve(string virtualPath, Func<string, string> mapPath)
        {
            var physical = mapPath(virtualPath.Replace("{version}", "*"));
            if (physical == null) return new string[0];
            var directory = System.IO.Path.GetDirectoryName(physical);
            var pattern = System.IO.Path.GetFileName(physical);
            if (directory == null || !Directory.Exists(directory)) return new string[0];
            return pattern.Contains("*") ? Directory.GetFiles(directory, pattern).OrderBy(f => f, StringComparer.Ordinal).ToArray()
                                         : File.Exists(physical) ? new[] { physical } : new string[0];
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath, "text/javascript")
        {
        }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath, "text/css")
        {
        }
    }

    public class BundleCollection : IEnumerable<Bundle>
    {
        private readonly List<Bundle> _bundles = new List<Bundle>();

        public void Add(Bundle bundle)
        {
            if (bundle == null) throw new ArgumentNullException(nameof(bundle));
            lock (_bundles)
            {
                _bundles.RemoveAll(b => string.Equals(b.Path, bundle.Path, StringComparison.OrdinalIgnoreCase));
                _bundles.Add(bundle);
            }
        }

        /// <summary>The bundle whose virtual path ("~/x") is the given app-relative path, or null.</summary>
        public Bundle GetBundleFor(string virtualPath)
        {
            lock (_bundles)
                return _bundles.FirstOrDefault(b => b.Path != null && string.Equals(b.Path, virtualPath, StringComparison.OrdinalIgnoreCase));
        }

        public int Count => _bundles.Count;

        public IEnumerator<Bundle> GetEnumerator()
        {
            lock (_bundles) return _bundles.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();

        public static bool EnableOptimizations { get; set; }
    }

    /// <summary>Answers a request for a bundle's path with the bundle's content.</summary>
    public class BundleModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.PostResolveRequestCache += (sender, e) =>
            {
                var context = ((HttpApplication)sender).Context;
                var bundle = BundleTable.Bundles.GetBundleFor(context.Request.AppRelativeCurrentExecutionFilePath);
                if (bundle == null) return;
                context.Response.ContentType = bundle.ContentType;
                context.Response.Write(bundle.GenerateContent(p => HostingEnvironment.MapPath(p) ?? context.Server.MapPath(p)));
                ((HttpApplication)sender).CompleteRequest();
            };
        }

        public void Dispose()
        {
        }
    }
}

namespace System.Web.Optimization
{
    /// <summary>Renders script tags for bundles (their virtual path) or single script files.</summary>
    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths) => Tags.Render("<script src=\"{0}\"></script>", paths);
    }

    /// <summary>Renders link tags for style bundles or single style files.</summary>
    public static class Styles
    {
        public static IHtmlString Render(params string[] paths) => Tags.Render("<link href=\"{0}\" rel=\"stylesheet\"/>", paths);
    }

    internal static class Tags
    {
        /// <summary>One tag per path, each with the path made absolute for the application ("~/x" -> "/app/x").</summary>
        internal static IHtmlString Render(string format, string[] paths)
        {
            var html = new StringBuilder();
            foreach (var path in paths ?? new string[0])
            {
                if (string.IsNullOrEmpty(path)) continue;
                var url = path.StartsWith("~", StringComparison.Ordinal) && HttpRuntime.AppDomainAppVirtualPath != null
                    ? VirtualPathUtility.ToAbsolute(path) : path;
                html.AppendFormat(format, HttpUtility.HtmlAttributeEncode(url)).AppendLine();
            }
            return new HtmlString(html.ToString());
        }
    }
}
