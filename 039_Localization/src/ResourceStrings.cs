/*
 * Resolves localized strings through one shared ResourceManager. Each LocalizedTextNNN accessor
 * asks GetResourceManager for the manager, which builds it on first use against this class's
 * assembly. The accessor then looks up the key that ResourceKeys.hy returns for that accessor's
 * own integer argument. Two static fields hold the shared state, the cached manager and an
 * optional culture override, and every accessor reads both. SetCulture changes the culture for
 * every later lookup in the process, so it must run before the strings it should affect are
 * fetched; with no override set, each lookup follows the calling thread's current UI culture.
 */
namespace PoweredBy.Localization.Properties;  // one assembly now: keeps this generated accessor apart from the other parts' ResourceStrings

/// <summary>
/// The attribute names StronglyTypedResourceBuilder as the producer of this type, so analyzers and
/// tools that honour GeneratedCodeAttribute treat the class as generated rather than hand-written.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class ResourceStrings {
    
    /// <summary>
    /// Cached manager, null until GetResourceManager first completes. Nothing here sets it back to
    /// null, so once filled every accessor shares this one instance for as long as the type stays
    /// loaded.
    /// </summary>
    private static global::System.Resources.ResourceManager resourceMan;
    
    /// <summary>
    /// Culture override handed to every GetString call. It starts as null, and ResourceManager
    /// treats a null culture as the calling thread's CurrentUICulture, so until SetCulture runs
    /// each thread gets strings in its own UI language. Because the field is static, one SetCulture
    /// call changes the result for all threads at once.
    /// </summary>
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    /// <summary>
    /// Stops code analysis from reporting this constructor under rule CA1811 (uncalled private
    /// code); nothing in this class invokes it, so the rule would otherwise flag it.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal ResourceStrings() {
    }
    
    /// <summary>
    /// Lazily creates and caches the manager. On the first call resourceMan is null, so a new
    /// ResourceManager is built for the base name returned by ResourceKeys.hy(-537915051), in this
    /// class's assembly, and stored. Later calls skip the branch and return the stored object. No
    /// lock guards the check, so two threads making the first call together can each build a
    /// manager, and the later assignment replaces the earlier one. Each caller still receives a
    /// non-null manager with the same base name and assembly.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        // ReferenceEquals compares references directly, so the test only asks whether the field
        // has been filled yet and cannot be changed by any overloaded equality operator.
        if (object.ReferenceEquals(resourceMan, null)) {
            // Constructing the manager does not open any resources. A wrong base name shows up
            // only when a GetString call runs, as a MissingManifestResourceException when no
            // resources for that name exist even for the neutral culture. The assembly argument
            // ties the search to the assembly containing this class, whichever assembly calls an
            // accessor.
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(ResourceKeys.hy(-537915051), typeof(ResourceStrings).Assembly);
            // The field is written only after the constructor has returned. If construction or
            // ResourceKeys.hy throws, resourceMan stays null and the next accessor call tries
            // again from the start.
            resourceMan = temp;
        }
        // Returning the field instead of temp gives a call that skipped the branch and a call that
        // just filled the field the same exit path.
        return resourceMan;
    }
    
    /// <summary>
    /// Returns the override stored by SetCulture, or null when none is set. Null here does not mean
    /// lookups fail: it means each lookup follows the calling thread's current UI culture.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetCulture() {
        return resourceCulture;
    }
    
    /// <summary>
    /// Stores the override for every later accessor call; strings returned earlier are not changed.
    /// Passing null removes the override and restores per-thread UI-culture lookups. Example: after
    /// SetCulture with fr-CA, a lookup tries the fr-CA resources, then fr, then the neutral
    /// resources, and returns the first match.
    /// </summary>
    internal static void SetCulture(global::System.Globalization.CultureInfo culture) {
        // A plain static write with no lock or validation, so an accessor running at the same
        // moment on another thread may use either the old culture or the new one.
        resourceCulture = culture;
    }
    
    /// <summary>
    /// Every accessor below follows this pattern: fetch the shared manager, get the key from
    /// ResourceKeys.hy with a fixed integer, and look it up in resourceCulture. Whichever accessor
    /// runs first in the process triggers creation of the manager.
    /// </summary>
    internal static string LocalizedText001() {
        // GetString returns null when the key is absent from the chosen culture and all its
        // fallbacks, so a missing entry reaches the caller as null rather than as an exception. It
        // throws InvalidOperationException when the entry exists but holds something other than a
        // string.
        return GetResourceManager().GetString(ResourceKeys.hy(-537915018), resourceCulture);
    }

    /// <summary>
    /// Only the integer argument differs between accessors. Editing it points the accessor at a
    /// different entry, while the numeric suffix in the method name has no part in which entry is
    /// read; renaming a method changes nothing at run time but breaks its callers.
    /// </summary>
    internal static string LocalizedText002() {
        // ResourceKeys.hy runs on every call, not once per accessor, because nothing here stores
        // the key it returns.
        return GetResourceManager().GetString(ResourceKeys.hy(-537915235), resourceCulture);
    }

    internal static string LocalizedText003() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915228), resourceCulture);
    }

    internal static string LocalizedText004() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915196), resourceCulture);
    }

    internal static string LocalizedText005() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915163), resourceCulture);
    }

    internal static string LocalizedText006() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915366), resourceCulture);
    }

    internal static string LocalizedText007() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915348), resourceCulture);
    }

    internal static string LocalizedText008() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915273), resourceCulture);
    }

    internal static string LocalizedText009() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914469), resourceCulture);
    }

    internal static string LocalizedText010() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914412), resourceCulture);
    }

    internal static string LocalizedText011() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914381), resourceCulture);
    }

    internal static string LocalizedText012() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914599), resourceCulture);
    }

    internal static string LocalizedText013() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914564), resourceCulture);
    }

    internal static string LocalizedText014() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914555), resourceCulture);
    }

    internal static string LocalizedText015() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914732), resourceCulture);
    }

    internal static string LocalizedText016() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914720), resourceCulture);
    }

    internal static string LocalizedText017() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914679), resourceCulture);
    }

    /// <summary>
    /// Accessors take no culture parameter, so the only way to read an entry in another language
    /// through them is SetCulture, which also changes every other thread's lookups. A caller that
    /// needs a one-off culture can call GetString on GetResourceManager() and pass that culture
    /// directly.
    /// </summary>
    internal static string LocalizedText018() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914857), resourceCulture);
    }

    internal static string LocalizedText019() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914844), resourceCulture);
    }

    internal static string LocalizedText020() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914806), resourceCulture);
    }

    internal static string LocalizedText021() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913968), resourceCulture);
    }

    internal static string LocalizedText022() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913927), resourceCulture);
    }

    internal static string LocalizedText023() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913917), resourceCulture);
    }

    internal static string LocalizedText024() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913878), resourceCulture);
    }

    internal static string LocalizedText025() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914056), resourceCulture);
    }

    internal static string LocalizedText026() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914044), resourceCulture);
    }

    internal static string LocalizedText027() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914219), resourceCulture);
    }

    internal static string LocalizedText028() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914177), resourceCulture);
    }

    internal static string LocalizedText029() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914176), resourceCulture);
    }

    internal static string LocalizedText030() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914363), resourceCulture);
    }

    internal static string LocalizedText031() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914273), resourceCulture);
    }

    internal static string LocalizedText032() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537914248), resourceCulture);
    }

    internal static string LocalizedText033() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913460), resourceCulture);
    }

    internal static string LocalizedText034() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913391), resourceCulture);
    }

    internal static string LocalizedText035() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913369), resourceCulture);
    }

    internal static string LocalizedText036() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913547), resourceCulture);
    }

    internal static string LocalizedText037() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913512), resourceCulture);
    }

    internal static string LocalizedText038() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913496), resourceCulture);
    }

    internal static string LocalizedText039() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913666), resourceCulture);
    }

    internal static string LocalizedText040() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913651), resourceCulture);
    }

    internal static string LocalizedText041() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913837), resourceCulture);
    }

    /// <summary>
    /// A save-and-restore sequence (GetCulture, SetCulture, read, then SetCulture with the saved
    /// value) is not atomic: an accessor call on another thread in between also sees the temporary
    /// culture.
    /// </summary>
    internal static string LocalizedText042() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913818), resourceCulture);
    }

    internal static string LocalizedText043() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913781), resourceCulture);
    }

    internal static string LocalizedText044() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912931), resourceCulture);
    }

    internal static string LocalizedText045() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912926), resourceCulture);
    }

    internal static string LocalizedText046() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912837), resourceCulture);
    }

    internal static string LocalizedText047() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913035), resourceCulture);
    }

    internal static string LocalizedText048() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913005), resourceCulture);
    }

    internal static string LocalizedText049() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912986), resourceCulture);
    }

    internal static string LocalizedText050() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913164), resourceCulture);
    }

    internal static string LocalizedText051() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913125), resourceCulture);
    }

    internal static string LocalizedText052() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913089), resourceCulture);
    }

    internal static string LocalizedText053() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913319), resourceCulture);
    }

    internal static string LocalizedText054() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913288), resourceCulture);
    }

    internal static string LocalizedText055() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913280), resourceCulture);
    }

    internal static string LocalizedText056() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537913240), resourceCulture);
    }

    internal static string LocalizedText057() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912391), resourceCulture);
    }

    internal static string LocalizedText058() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912359), resourceCulture);
    }

    internal static string LocalizedText059() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912349), resourceCulture);
    }

    internal static string LocalizedText060() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912522), resourceCulture);
    }

    internal static string LocalizedText061() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912484), resourceCulture);
    }

    internal static string LocalizedText062() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912480), resourceCulture);
    }

    internal static string LocalizedText063() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912651), resourceCulture);
    }

    internal static string LocalizedText064() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912612), resourceCulture);
    }

    internal static string LocalizedText065() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912584), resourceCulture);
    }

    internal static string LocalizedText066() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912827), resourceCulture);
    }

    internal static string LocalizedText067() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912788), resourceCulture);
    }

    /// <summary>
    /// An entry stored as an empty string comes back as an empty string, not null. A null check
    /// alone therefore misses blank entries, and an emptiness check alone misses absent ones.
    /// </summary>
    internal static string LocalizedText068() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912716), resourceCulture);
    }

    internal static string LocalizedText069() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911914), resourceCulture);
    }

    internal static string LocalizedText070() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911886), resourceCulture);
    }

    internal static string LocalizedText071() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911854), resourceCulture);
    }

    internal static string LocalizedText072() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911839), resourceCulture);
    }

    internal static string LocalizedText073() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912008), resourceCulture);
    }

    internal static string LocalizedText074() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911975), resourceCulture);
    }

    internal static string LocalizedText075() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911957), resourceCulture);
    }

    internal static string LocalizedText076() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912152), resourceCulture);
    }

    internal static string LocalizedText077() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912079), resourceCulture);
    }

    internal static string LocalizedText078() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912292), resourceCulture);
    }

    internal static string LocalizedText079() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912284), resourceCulture);
    }

    internal static string LocalizedText080() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537912203), resourceCulture);
    }

    internal static string LocalizedText081() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911400), resourceCulture);
    }

    internal static string LocalizedText082() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911377), resourceCulture);
    }

    internal static string LocalizedText083() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911297), resourceCulture);
    }

    internal static string LocalizedText084() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911546), resourceCulture);
    }

    internal static string LocalizedText085() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911464), resourceCulture);
    }

    internal static string LocalizedText086() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911445), resourceCulture);
    }

    internal static string LocalizedText087() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911617), resourceCulture);
    }

    internal static string LocalizedText088() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911601), resourceCulture);
    }

    internal static string LocalizedText089() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911787), resourceCulture);
    }

    internal static string LocalizedText090() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911757), resourceCulture);
    }

    internal static string LocalizedText091() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911737), resourceCulture);
    }

    internal static string LocalizedText092() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537911700), resourceCulture);
    }

    /// <summary>
    /// Nothing here catches exceptions. Anything thrown by ResourceKeys.hy, by building the
    /// manager, or by GetString reaches the caller of this accessor unchanged.
    /// </summary>
    internal static string LocalizedText093() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537919043), resourceCulture);
    }

    internal static string LocalizedText094() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537919014), resourceCulture);
    }

    internal static string LocalizedText095() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918994), resourceCulture);
    }

    internal static string LocalizedText096() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537919184), resourceCulture);
    }

    internal static string LocalizedText097() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537919160), resourceCulture);
    }

    internal static string LocalizedText098() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537919344), resourceCulture);
    }

    internal static string LocalizedText099() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537919324), resourceCulture);
    }

    internal static string LocalizedText100() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537919285), resourceCulture);
    }

    internal static string LocalizedText101() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537919462), resourceCulture);
    }

    internal static string LocalizedText102() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537919402), resourceCulture);
    }

    internal static string LocalizedText103() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537919390), resourceCulture);
    }

    internal static string LocalizedText104() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918539), resourceCulture);
    }

    internal static string LocalizedText105() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918516), resourceCulture);
    }

    internal static string LocalizedText106() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918698), resourceCulture);
    }

    internal static string LocalizedText107() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918659), resourceCulture);
    }

    internal static string LocalizedText108() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918651), resourceCulture);
    }

    internal static string LocalizedText109() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918827), resourceCulture);
    }

    internal static string LocalizedText110() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918809), resourceCulture);
    }

    internal static string LocalizedText111() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918729), resourceCulture);
    }

    internal static string LocalizedText112() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918973), resourceCulture);
    }

    internal static string LocalizedText113() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918889), resourceCulture);
    }

    internal static string LocalizedText114() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918876), resourceCulture);
    }

    internal static string LocalizedText115() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918077), resourceCulture);
    }

    internal static string LocalizedText116() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917998), resourceCulture);
    }

    internal static string LocalizedText117() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917959), resourceCulture);
    }

    /// <summary>
    /// Asking for a culture whose satellite resources are absent is not an error. The lookup drops
    /// to the parent culture and then to the neutral resources, so the text can be in a different
    /// language from the one requested, with no signal to the caller.
    /// </summary>
    internal static string LocalizedText118() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918198), resourceCulture);
    }

    internal static string LocalizedText119() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918127), resourceCulture);
    }

    internal static string LocalizedText120() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918082), resourceCulture);
    }

    internal static string LocalizedText121() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918285), resourceCulture);
    }

    internal static string LocalizedText122() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918244), resourceCulture);
    }

    internal static string LocalizedText123() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918225), resourceCulture);
    }

    internal static string LocalizedText124() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918414), resourceCulture);
    }

    internal static string LocalizedText125() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918371), resourceCulture);
    }

    internal static string LocalizedText126() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537918338), resourceCulture);
    }

    internal static string LocalizedText127() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917544), resourceCulture);
    }

    internal static string LocalizedText128() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917530), resourceCulture);
    }

    internal static string LocalizedText129() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917490), resourceCulture);
    }

    internal static string LocalizedText130() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917464), resourceCulture);
    }

    internal static string LocalizedText131() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917639), resourceCulture);
    }

    internal static string LocalizedText132() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917626), resourceCulture);
    }

    internal static string LocalizedText133() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917591), resourceCulture);
    }

    internal static string LocalizedText134() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917767), resourceCulture);
    }

    internal static string LocalizedText135() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917746), resourceCulture);
    }

    internal static string LocalizedText136() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917951), resourceCulture);
    }

    internal static string LocalizedText137() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917912), resourceCulture);
    }

    internal static string LocalizedText138() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917840), resourceCulture);
    }

    internal static string LocalizedText139() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917044), resourceCulture);
    }

    internal static string LocalizedText140() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916961), resourceCulture);
    }

    internal static string LocalizedText141() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916953), resourceCulture);
    }

    internal static string LocalizedText142() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917169), resourceCulture);
    }

    /// <summary>
    /// Repeated calls under the same culture return equal text while the embedded resources are
    /// unchanged, yet each call repeats the key derivation and the lookup. A caller reading this
    /// inside a loop can keep the result in a local.
    /// </summary>
    internal static string LocalizedText143() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917092), resourceCulture);
    }

    internal static string LocalizedText144() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917086), resourceCulture);
    }

    internal static string LocalizedText145() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917263), resourceCulture);
    }

    internal static string LocalizedText146() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917240), resourceCulture);
    }

    internal static string LocalizedText147() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917424), resourceCulture);
    }

    internal static string LocalizedText148() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917403), resourceCulture);
    }

    internal static string LocalizedText149() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917369), resourceCulture);
    }

    internal static string LocalizedText150() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537917330), resourceCulture);
    }

    internal static string LocalizedText151() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916507), resourceCulture);
    }

    internal static string LocalizedText152() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916427), resourceCulture);
    }

    internal static string LocalizedText153() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916653), resourceCulture);
    }

    internal static string LocalizedText154() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916611), resourceCulture);
    }

    internal static string LocalizedText155() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916580), resourceCulture);
    }

    internal static string LocalizedText156() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916572), resourceCulture);
    }

    internal static string LocalizedText157() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916786), resourceCulture);
    }

    internal static string LocalizedText158() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916718), resourceCulture);
    }

    internal static string LocalizedText159() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916697), resourceCulture);
    }

    internal static string LocalizedText160() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916922), resourceCulture);
    }

    internal static string LocalizedText161() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916886), resourceCulture);
    }

    internal static string LocalizedText162() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916805), resourceCulture);
    }

    internal static string LocalizedText163() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916030), resourceCulture);
    }

    internal static string LocalizedText164() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915952), resourceCulture);
    }

    internal static string LocalizedText165() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915914), resourceCulture);
    }

    internal static string LocalizedText166() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916159), resourceCulture);
    }

    internal static string LocalizedText167() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916115), resourceCulture);
    }

    /// <summary>
    /// A string fetched before a SetCulture call keeps the language it was fetched in. Text already
    /// stored or shown elsewhere is not refreshed when the culture changes, so code that keeps
    /// results must fetch them again.
    /// </summary>
    internal static string LocalizedText168() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916085), resourceCulture);
    }

    internal static string LocalizedText169() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916267), resourceCulture);
    }

    internal static string LocalizedText170() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916231), resourceCulture);
    }

    internal static string LocalizedText171() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916223), resourceCulture);
    }

    internal static string LocalizedText172() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916399), resourceCulture);
    }

    internal static string LocalizedText173() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916371), resourceCulture);
    }

    internal static string LocalizedText174() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916350), resourceCulture);
    }

    internal static string LocalizedText175() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537916320), resourceCulture);
    }

    internal static string LocalizedText176() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915511), resourceCulture);
    }

    internal static string LocalizedText177() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915433), resourceCulture);
    }

    internal static string LocalizedText178() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915393), resourceCulture);
    }

    internal static string LocalizedText179() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915644), resourceCulture);
    }

    internal static string LocalizedText180() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915616), resourceCulture);
    }

    internal static string LocalizedText181() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915576), resourceCulture);
    }

    internal static string LocalizedText182() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915751), resourceCulture);
    }

    internal static string LocalizedText183() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915713), resourceCulture);
    }

    internal static string LocalizedText184() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915694), resourceCulture);
    }

    internal static string LocalizedText185() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915882), resourceCulture);
    }

    internal static string LocalizedText186() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915894), resourceCulture);
    }

    internal static string LocalizedText187() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915824), resourceCulture);
    }

    internal static string LocalizedText188() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537915780), resourceCulture);
    }

    internal static string LocalizedText189() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906797), resourceCulture);
    }

    internal static string LocalizedText190() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906756), resourceCulture);
    }

    internal static string LocalizedText191() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906722), resourceCulture);
    }

    internal static string LocalizedText192() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906692), resourceCulture);
    }

    /// <summary>
    /// When a returned string is used as a format pattern, a missing entry yields null, and
    /// string.Format throws ArgumentNullException for a null format. The failure then appears at
    /// the formatting call, not here.
    /// </summary>
    internal static string LocalizedText193() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906926), resourceCulture);
    }

    internal static string LocalizedText194() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906883), resourceCulture);
    }

    internal static string LocalizedText195() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906849), resourceCulture);
    }

    internal static string LocalizedText196() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906818), resourceCulture);
    }

    internal static string LocalizedText197() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537907070), resourceCulture);
    }

    internal static string LocalizedText198() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906988), resourceCulture);
    }

    internal static string LocalizedText199() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906945), resourceCulture);
    }

    internal static string LocalizedText200() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537907174), resourceCulture);
    }

    internal static string LocalizedText201() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537907162), resourceCulture);
    }

    internal static string LocalizedText202() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537907123), resourceCulture);
    }

    internal static string LocalizedText203() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537907095), resourceCulture);
    }

    internal static string LocalizedText204() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906252), resourceCulture);
    }

    internal static string LocalizedText205() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906224), resourceCulture);
    }

    internal static string LocalizedText206() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906177), resourceCulture);
    }

    internal static string LocalizedText207() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906405), resourceCulture);
    }

    internal static string LocalizedText208() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906394), resourceCulture);
    }

    internal static string LocalizedText209() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906366), resourceCulture);
    }

    internal static string LocalizedText210() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906333), resourceCulture);
    }

    internal static string LocalizedText211() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906559), resourceCulture);
    }

    internal static string LocalizedText212() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906528), resourceCulture);
    }

    internal static string LocalizedText213() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906494), resourceCulture);
    }

    internal static string LocalizedText214() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906452), resourceCulture);
    }

    internal static string LocalizedText215() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906640), resourceCulture);
    }

    internal static string LocalizedText216() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906599), resourceCulture);
    }

    internal static string LocalizedText217() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906585), resourceCulture);
    }

    /// <summary>
    /// Passing the invariant culture to SetCulture makes lookups read the neutral resources
    /// directly and skip any satellite resources. This gives one fixed language regardless of each
    /// thread's UI culture.
    /// </summary>
    internal static string LocalizedText218() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905777), resourceCulture);
    }

    internal static string LocalizedText219() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905712), resourceCulture);
    }

    internal static string LocalizedText220() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905670), resourceCulture);
    }

    internal static string LocalizedText221() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905868), resourceCulture);
    }

    internal static string LocalizedText222() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905826), resourceCulture);
    }

    internal static string LocalizedText223() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905823), resourceCulture);
    }

    internal static string LocalizedText224() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905989), resourceCulture);
    }

    internal static string LocalizedText225() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905925), resourceCulture);
    }

    internal static string LocalizedText226() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906165), resourceCulture);
    }

    internal static string LocalizedText227() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906082), resourceCulture);
    }

    internal static string LocalizedText228() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537906053), resourceCulture);
    }

    internal static string LocalizedText229() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905265), resourceCulture);
    }

    internal static string LocalizedText230() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905198), resourceCulture);
    }

    internal static string LocalizedText231() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905385), resourceCulture);
    }

    internal static string LocalizedText232() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905367), resourceCulture);
    }

    internal static string LocalizedText233() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905298), resourceCulture);
    }

    internal static string LocalizedText234() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905490), resourceCulture);
    }

    internal static string LocalizedText235() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905415), resourceCulture);
    }

    internal static string LocalizedText236() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905635), resourceCulture);
    }

    internal static string LocalizedText237() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905616), resourceCulture);
    }

    internal static string LocalizedText238() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905545), resourceCulture);
    }

    internal static string LocalizedText239() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904715), resourceCulture);
    }

    internal static string LocalizedText240() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904643), resourceCulture);
    }

    internal static string LocalizedText241() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904838), resourceCulture);
    }

    internal static string LocalizedText242() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904775), resourceCulture);
    }

    /// <summary>
    /// The manager was created with this class's assembly, so every entry must be embedded there or
    /// in its satellites. Moving the resource file to another assembly makes all accessors fail,
    /// not just this one.
    /// </summary>
    internal static string LocalizedText243() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904961), resourceCulture);
    }

    internal static string LocalizedText244() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904951), resourceCulture);
    }

    internal static string LocalizedText245() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905126), resourceCulture);
    }

    internal static string LocalizedText246() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905065), resourceCulture);
    }

    internal static string LocalizedText247() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537905030), resourceCulture);
    }

    internal static string LocalizedText248() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904250), resourceCulture);
    }

    internal static string LocalizedText249() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904220), resourceCulture);
    }

    internal static string LocalizedText250() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904192), resourceCulture);
    }

    internal static string LocalizedText251() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904147), resourceCulture);
    }

    internal static string LocalizedText252() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904375), resourceCulture);
    }

    internal static string LocalizedText253() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904315), resourceCulture);
    }

    internal static string LocalizedText254() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904484), resourceCulture);
    }

    internal static string LocalizedText255() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904480), resourceCulture);
    }

    internal static string LocalizedText256() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904396), resourceCulture);
    }

    internal static string LocalizedText257() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904615), resourceCulture);
    }

    internal static string LocalizedText258() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904608), resourceCulture);
    }

    internal static string LocalizedText259() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537904568), resourceCulture);
    }

    internal static string LocalizedText260() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537903718), resourceCulture);
    }

    internal static string LocalizedText261() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537903659), resourceCulture);
    }

    internal static string LocalizedText262() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537903619), resourceCulture);
    }

    internal static string LocalizedText263() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537903846), resourceCulture);
    }

    internal static string LocalizedText264() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537903838), resourceCulture);
    }

    internal static string LocalizedText265() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537903797), resourceCulture);
    }

    internal static string LocalizedText266() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537903980), resourceCulture);
    }

    /// <summary>
    /// Last accessor in the list. A new string needs a new method of the same shape with its own
    /// integer argument. Nothing here indexes or enumerates the accessors, so the order of the
    /// methods has no effect.
    /// </summary>
    internal static string LocalizedText267() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537903946), resourceCulture);
    }
}
