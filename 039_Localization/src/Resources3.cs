/// <summary>
/// Static accessors over one ResourceManager bound to this assembly. The manager is created on
/// first use and then reused, and a shared culture field chooses which localized set later lookups
/// read. Each ResourceTextNNN method returns the string stored under the name that ResourceKeys.hy
/// returns for its fixed argument. A null culture means the calling thread's current UI culture.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0"), global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class Resources3
{
	/// <summary>
	/// Null until GetResourceManager first runs; after that it is kept for the life of the process.
	/// </summary>
	static System.Resources.ResourceManager resourceMan;

	/// <summary>
	/// Passed to every GetString call. While it is null, ResourceManager uses the calling thread's
	/// CurrentUICulture.
	/// </summary>
	static global::System.Globalization.CultureInfo resourceCulture;

	/// <summary>
	/// Holds no instance state; all other members are static, so callers never need an instance.
	/// </summary>
	internal Resources3()
	{
	}

	/// <summary>
	/// Creates the manager on the first call, from the base name ResourceKeys.hy returns and this
	/// class's assembly; later calls return the same instance.
	/// </summary>
	internal static System.Resources.ResourceManager GetResourceManager()
	{
		if ((resourceMan == null))
		{
			// The manager looks for neutral resources in this assembly and for localized ones in
			// its satellite assemblies.
			resourceMan = new System.Resources.ResourceManager(ResourceKeys.hy(-537824925), typeof(Resources3).Assembly);
		}
		return resourceMan;
	}

	/// <summary>
	/// Returns whatever SetCulture last stored, or null if it was never called.
	/// </summary>
	internal static global::System.Globalization.CultureInfo GetCulture()
	{
		return resourceCulture;
	}

	/// <summary>
	/// The field is static, so this changes the culture for later lookups from every thread.
	/// Passing null returns each thread to its own UI culture.
	/// </summary>
	internal static void SetCulture(global::System.Globalization.CultureInfo culture)
	{
		resourceCulture = culture;
	}

	/// <summary>
	/// GetString returns null when no resource set holds the name. It throws
	/// MissingManifestResourceException when even the neutral resources cannot be found.
	/// </summary>
	internal static string ResourceText001()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537825140), resourceCulture);
	}

	internal static string ResourceText002()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537825096), resourceCulture);
	}

	internal static string ResourceText003()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537825071), resourceCulture);
	}

	internal static string ResourceText004()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537825034), resourceCulture);
	}

	internal static string ResourceText005()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537825048), resourceCulture);
	}

	/// <summary>
	/// Lookup falls back through parent cultures. With the culture set to fr-CA, the manager tries
	/// fr-CA, then fr, then the neutral resources.
	/// </summary>
	internal static string ResourceText006()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537825271), resourceCulture);
	}

	internal static string ResourceText007()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537825193), resourceCulture);
	}

	internal static string ResourceText008()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537825164), resourceCulture);
	}

	internal static string ResourceText009()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537825170), resourceCulture);
	}

	internal static string ResourceText010()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824371), resourceCulture);
	}

	internal static string ResourceText011()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824345), resourceCulture);
	}

	internal static string ResourceText012()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824315), resourceCulture);
	}

	internal static string ResourceText013()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824269), resourceCulture);
	}

	internal static string ResourceText014()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824484), resourceCulture);
	}

	internal static string ResourceText015()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824462), resourceCulture);
	}

	/// <summary>
	/// ResourceManager caches the resource set for each culture, so only the first call for a
	/// culture loads it.
	/// </summary>
	internal static string ResourceText016()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824420), resourceCulture);
	}

	internal static string ResourceText017()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824387), resourceCulture);
	}

	internal static string ResourceText018()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824624), resourceCulture);
	}

	internal static string ResourceText019()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824591), resourceCulture);
	}

	internal static string ResourceText020()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824554), resourceCulture);
	}

	internal static string ResourceText021()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824566), resourceCulture);
	}

	internal static string ResourceText022()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824744), resourceCulture);
	}

	internal static string ResourceText023()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824711), resourceCulture);
	}

	internal static string ResourceText024()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824674), resourceCulture);
	}

	internal static string ResourceText025()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824665), resourceCulture);
	}

	internal static string ResourceText026()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823870), resourceCulture);
	}

	internal static string ResourceText027()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823834), resourceCulture);
	}

	internal static string ResourceText028()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823804), resourceCulture);
	}

	internal static string ResourceText029()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823749), resourceCulture);
	}

	internal static string ResourceText030()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823971), resourceCulture);
	}

	/// <summary>
	/// Names are matched case-sensitively, because IgnoreCase is left at its default of false on
	/// this manager.
	/// </summary>
	internal static string ResourceText031()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823952), resourceCulture);
	}

	internal static string ResourceText032()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823918), resourceCulture);
	}

	internal static string ResourceText033()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823884), resourceCulture);
	}

	internal static string ResourceText034()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824107), resourceCulture);
	}

	internal static string ResourceText035()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824077), resourceCulture);
	}

	internal static string ResourceText036()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824042), resourceCulture);
	}

	internal static string ResourceText037()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824053), resourceCulture);
	}

	internal static string ResourceText038()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824025), resourceCulture);
	}

	internal static string ResourceText039()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824226), resourceCulture);
	}

	internal static string ResourceText040()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824202), resourceCulture);
	}

	internal static string ResourceText041()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824210), resourceCulture);
	}

	internal static string ResourceText042()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824187), resourceCulture);
	}

	internal static string ResourceText043()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824141), resourceCulture);
	}

	internal static string ResourceText044()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537824152), resourceCulture);
	}

	internal static string ResourceText045()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823346), resourceCulture);
	}

	internal static string ResourceText046()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823315), resourceCulture);
	}

	internal static string ResourceText047()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823289), resourceCulture);
	}

	internal static string ResourceText048()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823260), resourceCulture);
	}

	/// <summary>
	/// If the entry under this name is not a string, GetString throws InvalidOperationException
	/// instead of converting it.
	/// </summary>
	internal static string ResourceText049()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823463), resourceCulture);
	}

	internal static string ResourceText050()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823438), resourceCulture);
	}

	internal static string ResourceText051()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823408), resourceCulture);
	}

	internal static string ResourceText052()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823370), resourceCulture);
	}

	internal static string ResourceText053()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823381), resourceCulture);
	}

	internal static string ResourceText054()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823554), resourceCulture);
	}

	internal static string ResourceText055()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823539), resourceCulture);
	}

	internal static string ResourceText056()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823724), resourceCulture);
	}

	internal static string ResourceText057()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823710), resourceCulture);
	}

	internal static string ResourceText058()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823619), resourceCulture);
	}

	internal static string ResourceText059()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822833), resourceCulture);
	}

	internal static string ResourceText060()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822756), resourceCulture);
	}

	internal static string ResourceText061()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822740), resourceCulture);
	}

	internal static string ResourceText062()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822965), resourceCulture);
	}

	internal static string ResourceText063()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822929), resourceCulture);
	}

	internal static string ResourceText064()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822906), resourceCulture);
	}

	/// <summary>
	/// Each accessor reads resourceCulture at call time, so a SetCulture between two calls changes
	/// the next result.
	/// </summary>
	internal static string ResourceText065()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822879), resourceCulture);
	}

	internal static string ResourceText066()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823093), resourceCulture);
	}

	internal static string ResourceText067()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823064), resourceCulture);
	}

	internal static string ResourceText068()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823038), resourceCulture);
	}

	internal static string ResourceText069()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823007), resourceCulture);
	}

	internal static string ResourceText070()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823218), resourceCulture);
	}

	internal static string ResourceText071()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823192), resourceCulture);
	}

	internal static string ResourceText072()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823168), resourceCulture);
	}

	internal static string ResourceText073()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537823129), resourceCulture);
	}

	internal static string ResourceText074()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822305), resourceCulture);
	}

	internal static string ResourceText075()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822278), resourceCulture);
	}

	internal static string ResourceText076()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822270), resourceCulture);
	}

	internal static string ResourceText077()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822234), resourceCulture);
	}

	internal static string ResourceText078()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822438), resourceCulture);
	}

	internal static string ResourceText079()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822408), resourceCulture);
	}

	internal static string ResourceText080()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822382), resourceCulture);
	}

	internal static string ResourceText081()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822347), resourceCulture);
	}

	internal static string ResourceText082()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822365), resourceCulture);
	}

	internal static string ResourceText083()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822588), resourceCulture);
	}

	internal static string ResourceText084()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822535), resourceCulture);
	}

	/// <summary>
	/// Like every accessor before it, this one does a fresh lookup per call and keeps no copy of
	/// the string.
	/// </summary>
	internal static string ResourceText085()
	{
		return GetResourceManager().GetString(ResourceKeys.hy(-537822552), resourceCulture);
	}
}
