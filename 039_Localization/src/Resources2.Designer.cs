using System.Globalization;
using System.Resources;
namespace PoweredBy.Localization.Properties;  // one assembly now: keeps this generated accessor apart from 047's Resources2

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class Resources2 {

    private static ResourceManager resourceMan;

    private static CultureInfo resourceCulture;

    internal Resources2() {
    }

    internal static ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            ResourceManager temp = new ResourceManager(ResourceKeys.hy(-537838503), typeof(Resources2).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }

    internal static CultureInfo GetCulture() {
        return resourceCulture;
    }

    internal static void SetCulture(CultureInfo culture) {
        resourceCulture = culture;
    }

    internal static string LocalizedString001() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537838493), resourceCulture);
    }

    internal static string LocalizedString002() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837639), resourceCulture);
    }

    internal static string LocalizedString003() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837623), resourceCulture);
    }

    internal static string LocalizedString004() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837820), resourceCulture);
    }

    internal static string LocalizedString005() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837743), resourceCulture);
    }

    internal static string LocalizedString006() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837713), resourceCulture);
    }

    internal static string LocalizedString007() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837893), resourceCulture);
    }

    internal static string LocalizedString008() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837840), resourceCulture);
    }

    internal static string LocalizedString009() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537838065), resourceCulture);
    }

    internal static string LocalizedString010() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837986), resourceCulture);
    }

    internal static string LocalizedString011() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537845321), resourceCulture);
    }

    internal static string LocalizedString012() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537845278), resourceCulture);
    }

    internal static string LocalizedString013() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537845410), resourceCulture);
    }

    internal static string LocalizedString014() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537845624), resourceCulture);
    }

    internal static string LocalizedString015() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537845511), resourceCulture);
    }

    internal static string LocalizedString016() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537845716), resourceCulture);
    }

    internal static string LocalizedString017() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537845633), resourceCulture);
    }

    internal static string LocalizedString018() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844852), resourceCulture);
    }

    internal static string LocalizedString019() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844769), resourceCulture);
    }

    internal static string LocalizedString020() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844756), resourceCulture);
    }

    internal static string LocalizedString021() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844943), resourceCulture);
    }

    internal static string LocalizedString022() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844904), resourceCulture);
    }

    internal static string LocalizedString023() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844887), resourceCulture);
    }

    internal static string LocalizedString024() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537845036), resourceCulture);
    }

    internal static string LocalizedString025() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537845227), resourceCulture);
    }

    internal static string LocalizedString026() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537845209), resourceCulture);
    }

    internal static string LocalizedString027() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537845127), resourceCulture);
    }

    internal static string LocalizedString028() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844292), resourceCulture);
    }

    internal static string LocalizedString029() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844278), resourceCulture);
    }

    internal static string LocalizedString030() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844474), resourceCulture);
    }

    internal static string LocalizedString031() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844398), resourceCulture);
    }

    internal static string LocalizedString032() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844375), resourceCulture);
    }

    internal static string LocalizedString033() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844567), resourceCulture);
    }

    internal static string LocalizedString034() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844481), resourceCulture);
    }

    internal static string LocalizedString035() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844681), resourceCulture);
    }

    internal static string LocalizedString036() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844659), resourceCulture);
    }

    internal static string LocalizedString037() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843812), resourceCulture);
    }

    internal static string LocalizedString038() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843795), resourceCulture);
    }

    internal static string LocalizedString039() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843720), resourceCulture);
    }

    internal static string LocalizedString040() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843915), resourceCulture);
    }

    internal static string LocalizedString041() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843878), resourceCulture);
    }

    internal static string LocalizedString042() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844074), resourceCulture);
    }

    internal static string LocalizedString043() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844055), resourceCulture);
    }

    internal static string LocalizedString044() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843993), resourceCulture);
    }

    internal static string LocalizedString045() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844190), resourceCulture);
    }

    internal static string LocalizedString046() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537844116), resourceCulture);
    }

    internal static string LocalizedString047() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843241), resourceCulture);
    }

    internal static string LocalizedString048() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843431), resourceCulture);
    }

    internal static string LocalizedString049() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843370), resourceCulture);
    }

    internal static string LocalizedString050() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843347), resourceCulture);
    }

    internal static string LocalizedString051() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843526), resourceCulture);
    }

    internal static string LocalizedString052() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843471), resourceCulture);
    }

    internal static string LocalizedString053() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843708), resourceCulture);
    }

    internal static string LocalizedString054() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843671), resourceCulture);
    }

    internal static string LocalizedString055() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843615), resourceCulture);
    }

    internal static string LocalizedString056() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842753), resourceCulture);
    }

    internal static string LocalizedString057() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842701), resourceCulture);
    }

    internal static string LocalizedString058() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842891), resourceCulture);
    }

    internal static string LocalizedString059() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842875), resourceCulture);
    }

    internal static string LocalizedString060() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842837), resourceCulture);
    }

    internal static string LocalizedString061() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843033), resourceCulture);
    }

    internal static string LocalizedString062() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842959), resourceCulture);
    }

    internal static string LocalizedString063() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843191), resourceCulture);
    }

    internal static string LocalizedString064() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537843129), resourceCulture);
    }

    internal static string LocalizedString065() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842277), resourceCulture);
    }

    internal static string LocalizedString066() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842211), resourceCulture);
    }

    internal static string LocalizedString067() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842197), resourceCulture);
    }

    internal static string LocalizedString068() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842393), resourceCulture);
    }

    internal static string LocalizedString069() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842354), resourceCulture);
    }

    internal static string LocalizedString070() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842537), resourceCulture);
    }

    internal static string LocalizedString071() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842524), resourceCulture);
    }

    internal static string LocalizedString072() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842485), resourceCulture);
    }

    internal static string LocalizedString073() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842682), resourceCulture);
    }

    internal static string LocalizedString074() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842605), resourceCulture);
    }

    internal static string LocalizedString075() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842580), resourceCulture);
    }

    internal static string LocalizedString076() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537841729), resourceCulture);
    }

    internal static string LocalizedString077() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537841713), resourceCulture);
    }

    internal static string LocalizedString078() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537841891), resourceCulture);
    }

    internal static string LocalizedString079() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537841839), resourceCulture);
    }

    internal static string LocalizedString080() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537841813), resourceCulture);
    }

    internal static string LocalizedString081() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842004), resourceCulture);
    }

    internal static string LocalizedString082() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537841933), resourceCulture);
    }

    internal static string LocalizedString083() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842161), resourceCulture);
    }

    internal static string LocalizedString084() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842087), resourceCulture);
    }

    internal static string LocalizedString085() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537842071), resourceCulture);
    }

    internal static string LocalizedString086() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833025), resourceCulture);
    }

    internal static string LocalizedString087() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833020), resourceCulture);
    }

    internal static string LocalizedString088() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832984), resourceCulture);
    }

    internal static string LocalizedString089() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833156), resourceCulture);
    }

    internal static string LocalizedString090() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833150), resourceCulture);
    }

    internal static string LocalizedString091() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833319), resourceCulture);
    }

    internal static string LocalizedString092() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833302), resourceCulture);
    }

    internal static string LocalizedString093() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833246), resourceCulture);
    }

    internal static string LocalizedString094() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833416), resourceCulture);
    }

    internal static string LocalizedString095() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833353), resourceCulture);
    }

    internal static string LocalizedString096() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832576), resourceCulture);
    }

    internal static string LocalizedString097() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832490), resourceCulture);
    }

    internal static string LocalizedString098() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832454), resourceCulture);
    }

    internal static string LocalizedString099() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832657), resourceCulture);
    }

    internal static string LocalizedString100() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832812), resourceCulture);
    }

    internal static string LocalizedString101() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832749), resourceCulture);
    }

    internal static string LocalizedString102() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832736), resourceCulture);
    }

    internal static string LocalizedString103() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832905), resourceCulture);
    }

    internal static string LocalizedString104() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832895), resourceCulture);
    }

    internal static string LocalizedString105() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832019), resourceCulture);
    }

    internal static string LocalizedString106() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832174), resourceCulture);
    }

    internal static string LocalizedString107() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832066), resourceCulture);
    }

    internal static string LocalizedString108() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832257), resourceCulture);
    }

    internal static string LocalizedString109() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832206), resourceCulture);
    }

    internal static string LocalizedString110() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832439), resourceCulture);
    }

    internal static string LocalizedString111() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537832358), resourceCulture);
    }

    internal static string LocalizedString112() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831536), resourceCulture);
    }

    internal static string LocalizedString113() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831508), resourceCulture);
    }

    internal static string LocalizedString114() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831431), resourceCulture);
    }

    internal static string LocalizedString115() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831672), resourceCulture);
    }

    internal static string LocalizedString116() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831609), resourceCulture);
    }

    internal static string LocalizedString117() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831792), resourceCulture);
    }

    internal static string LocalizedString118() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831765), resourceCulture);
    }

    internal static string LocalizedString119() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831712), resourceCulture);
    }

    internal static string LocalizedString120() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831876), resourceCulture);
    }

    internal static string LocalizedString121() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831860), resourceCulture);
    }

    internal static string LocalizedString122() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831022), resourceCulture);
    }

    internal static string LocalizedString123() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831007), resourceCulture);
    }

    internal static string LocalizedString124() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830966), resourceCulture);
    }

    internal static string LocalizedString125() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831142), resourceCulture);
    }

    internal static string LocalizedString126() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831128), resourceCulture);
    }

    internal static string LocalizedString127() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831067), resourceCulture);
    }

    internal static string LocalizedString128() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831244), resourceCulture);
    }

    internal static string LocalizedString129() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831232), resourceCulture);
    }

    internal static string LocalizedString130() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831406), resourceCulture);
    }

    internal static string LocalizedString131() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831380), resourceCulture);
    }

    internal static string LocalizedString132() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537831300), resourceCulture);
    }

    internal static string LocalizedString133() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830489), resourceCulture);
    }

    internal static string LocalizedString134() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830422), resourceCulture);
    }

    internal static string LocalizedString135() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830617), resourceCulture);
    }

    internal static string LocalizedString136() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830538), resourceCulture);
    }

    internal static string LocalizedString137() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830770), resourceCulture);
    }

    internal static string LocalizedString138() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830716), resourceCulture);
    }

    internal static string LocalizedString139() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830860), resourceCulture);
    }

    internal static string LocalizedString140() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830789), resourceCulture);
    }

    internal static string LocalizedString141() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537829972), resourceCulture);
    }

    internal static string LocalizedString142() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537829894), resourceCulture);
    }

    internal static string LocalizedString143() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830090), resourceCulture);
    }

    internal static string LocalizedString144() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830076), resourceCulture);
    }

    internal static string LocalizedString145() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830040), resourceCulture);
    }

    internal static string LocalizedString146() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830211), resourceCulture);
    }

    internal static string LocalizedString147() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830204), resourceCulture);
    }

    internal static string LocalizedString148() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830383), resourceCulture);
    }

    internal static string LocalizedString149() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830368), resourceCulture);
    }

    internal static string LocalizedString150() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537830279), resourceCulture);
    }

    internal static string LocalizedString151() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537829452), resourceCulture);
    }

    internal static string LocalizedString152() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537829427), resourceCulture);
    }

    internal static string LocalizedString153() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537829608), resourceCulture);
    }

    internal static string LocalizedString154() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537829552), resourceCulture);
    }

    internal static string LocalizedString155() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537829522), resourceCulture);
    }

    internal static string LocalizedString156() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537829676), resourceCulture);
    }

    internal static string LocalizedString157() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537829871), resourceCulture);
    }

    internal static string LocalizedString158() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537829805), resourceCulture);
    }

    internal static string LocalizedString159() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837165), resourceCulture);
    }

    internal static string LocalizedString160() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837101), resourceCulture);
    }

    internal static string LocalizedString161() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837295), resourceCulture);
    }

    internal static string LocalizedString162() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837267), resourceCulture);
    }

    internal static string LocalizedString163() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837185), resourceCulture);
    }

    internal static string LocalizedString164() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837378), resourceCulture);
    }

    internal static string LocalizedString165() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837313), resourceCulture);
    }

    internal static string LocalizedString166() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837519), resourceCulture);
    }

    internal static string LocalizedString167() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837495), resourceCulture);
    }

    internal static string LocalizedString168() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836669), resourceCulture);
    }

    internal static string LocalizedString169() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836581), resourceCulture);
    }

    internal static string LocalizedString170() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836778), resourceCulture);
    }

    internal static string LocalizedString171() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836765), resourceCulture);
    }

    internal static string LocalizedString172() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836692), resourceCulture);
    }

    internal static string LocalizedString173() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836881), resourceCulture);
    }

    internal static string LocalizedString174() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836819), resourceCulture);
    }

    internal static string LocalizedString175() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537837007), resourceCulture);
    }

    internal static string LocalizedString176() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836965), resourceCulture);
    }

    internal static string LocalizedString177() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836156), resourceCulture);
    }

    internal static string LocalizedString178() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836089), resourceCulture);
    }

    internal static string LocalizedString179() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836275), resourceCulture);
    }

    internal static string LocalizedString180() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836218), resourceCulture);
    }

    internal static string LocalizedString181() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836412), resourceCulture);
    }

    internal static string LocalizedString182() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836328), resourceCulture);
    }

    internal static string LocalizedString183() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836308), resourceCulture);
    }

    internal static string LocalizedString184() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836511), resourceCulture);
    }

    internal static string LocalizedString185() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836419), resourceCulture);
    }

    internal static string LocalizedString186() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835634), resourceCulture);
    }

    internal static string LocalizedString187() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835583), resourceCulture);
    }

    internal static string LocalizedString188() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835748), resourceCulture);
    }

    internal static string LocalizedString189() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835731), resourceCulture);
    }

    internal static string LocalizedString190() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835655), resourceCulture);
    }

    internal static string LocalizedString191() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835893), resourceCulture);
    }

    internal static string LocalizedString192() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835825), resourceCulture);
    }

    internal static string LocalizedString193() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537836027), resourceCulture);
    }

    internal static string LocalizedString194() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835917), resourceCulture);
    }

    internal static string LocalizedString195() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835122), resourceCulture);
    }

    internal static string LocalizedString196() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835015), resourceCulture);
    }

    internal static string LocalizedString197() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835230), resourceCulture);
    }

    internal static string LocalizedString198() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835373), resourceCulture);
    }

    internal static string LocalizedString199() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835348), resourceCulture);
    }

    internal static string LocalizedString200() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835268), resourceCulture);
    }

    internal static string LocalizedString201() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835473), resourceCulture);
    }

    internal static string LocalizedString202() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537835397), resourceCulture);
    }

    internal static string LocalizedString203() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834621), resourceCulture);
    }

    internal static string LocalizedString204() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834583), resourceCulture);
    }

    internal static string LocalizedString205() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834522), resourceCulture);
    }

    internal static string LocalizedString206() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834701), resourceCulture);
    }

    internal static string LocalizedString207() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834686), resourceCulture);
    }

    internal static string LocalizedString208() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834862), resourceCulture);
    }

    internal static string LocalizedString209() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834795), resourceCulture);
    }

    internal static string LocalizedString210() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834979), resourceCulture);
    }

    internal static string LocalizedString211() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834966), resourceCulture);
    }

    internal static string LocalizedString212() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834902), resourceCulture);
    }

    internal static string LocalizedString213() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834053), resourceCulture);
    }

    internal static string LocalizedString214() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833996), resourceCulture);
    }

    internal static string LocalizedString215() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834232), resourceCulture);
    }

    internal static string LocalizedString216() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834174), resourceCulture);
    }

    internal static string LocalizedString217() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834133), resourceCulture);
    }

    internal static string LocalizedString218() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834358), resourceCulture);
    }

    internal static string LocalizedString219() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834298), resourceCulture);
    }

    internal static string LocalizedString220() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834477), resourceCulture);
    }

    internal static string LocalizedString221() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537834454), resourceCulture);
    }

    internal static string LocalizedString222() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833599), resourceCulture);
    }

    internal static string LocalizedString223() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833486), resourceCulture);
    }

    internal static string LocalizedString224() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833692), resourceCulture);
    }

    internal static string LocalizedString225() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833627), resourceCulture);
    }

    internal static string LocalizedString226() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833808), resourceCulture);
    }

    internal static string LocalizedString227() {
        return GetResourceManager().GetString(ResourceKeys.hy(-537833735), resourceCulture);
    }
}
