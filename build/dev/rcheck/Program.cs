// Developer tool (net10.0, not part of the product): lists every compile error of chosen engine files,
// method bodies included, which csc does not report while any declaration error is left.
// usage: rcheck <file with the csc command line of the engine build> <path fragments, comma-separated>
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
var line = File.ReadAllText(args[0]).Trim();
var idx = line.IndexOf(" /noconfig");
var argText = line.Substring(idx + 1);
var parsed = CSharpCommandLineParser.Default.Parse(SplitArgs(argText), Environment.CurrentDirectory, "/usr/share/dotnet/sdk/10.0.401/Roslyn/bincore");
var trees = parsed.SourceFiles.Where(f => File.Exists(f.Path)).AsParallel().Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f.Path), (CSharpParseOptions)parsed.ParseOptions, f.Path)).ToList();
var refs = parsed.MetadataReferences.Select(r => (MetadataReference)MetadataReference.CreateFromFile(r.Reference)).ToList();
var comp = CSharpCompilation.Create("x", trees, refs, parsed.CompilationOptions);
var filters = args[1].Split(',');
var targets = trees.Where(t => filters.Any(f => t.FilePath.Contains(f))).ToList();
var results = new System.Collections.Concurrent.ConcurrentBag<string>();
Parallel.ForEach(targets, t => {
    var model = comp.GetSemanticModel(t);
    foreach (var d in model.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error))
        results.Add(d.ToString());
});
foreach (var r in results.OrderBy(x => x)) Console.WriteLine(r);
static IEnumerable<string> SplitArgs(string s) {
    var list = new List<string>(); var sb = new System.Text.StringBuilder(); bool q = false;
    foreach (var c in s) { if (c == '"') { q = !q; continue; } if (c == ' ' && !q) { if (sb.Length > 0) { list.Add(sb.ToString()); sb.Clear(); } } else sb.Append(c); }
    if (sb.Length > 0) list.Add(sb.ToString()); return list;
}
