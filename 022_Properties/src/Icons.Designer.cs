/// <summary>
///   A lokalizált karakterláncok kereséséhez stb. használható, erősen tipizált erőforrás-osztály.
/// </summary>
// Ezt az osztályt a ResGen vagy a Visual Studio hozta létre automatikusan. 
// Ha módosítani szeretné, futtassa újra a ResGen-t az .ResX fájlból vagy törölje, majd építse újra a Visual Studio-projektet.
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed partial class Icons {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
    private static global::System.Globalization.CultureInfo resourceCulture;
    
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal Icons() {
    }
    
    /// <summary>
    ///   Visszaadja az osztály által használt, gyorsítótárban tárolt ResourceManager példányt.
    /// </summary>
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ObbeNo.MigrationService.ServiceManager.UI.Properties.Resources", typeof(Icons).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    
    /// <summary>
    ///   Minden erőforrás erősen típusos keresési szótárának visszaadott felülbírálása. Felülírja a jelenlegi szál CurrentUICulture tulajdonsága.
    /// </summary>
    internal static global::System.Globalization.CultureInfo GetResourceCulture() {
        return resourceCulture;
    }
    
    internal static void SetResourceCulture(global::System.Globalization.CultureInfo value) {
        resourceCulture = value;
    }
    
    /// <summary>
    ///   Visszaad egy, a(z) (Bitmap) típusú lokalizált erőforrást.
    /// </summary>
    internal static System.Drawing.Bitmap GetBitmapOne() {
        object obj = GetResourceManager().GetObject("BlueIcon", resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
    
    /// <summary>
    ///   Visszaad egy, a(z) (Bitmap) típusú lokalizált erőforrást.
    /// </summary>
    internal static System.Drawing.Bitmap GetBitmapTwo() {
        object obj = GetResourceManager().GetObject("ExclamationIcon", resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
    
    /// <summary>
    ///   Visszaad egy, a(z) (Bitmap) típusú lokalizált erőforrást.
    /// </summary>
    internal static System.Drawing.Bitmap GetBitmapThree() {
        object obj = GetResourceManager().GetObject("FolderIcon", resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
    
    /// <summary>
    ///   Visszaad egy, a(z) (Bitmap) típusú lokalizált erőforrást.
    /// </summary>
    internal static System.Drawing.Bitmap GetBitmapFour() {
        object obj = GetResourceManager().GetObject("GearIcon", resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
    
    /// <summary>
    ///   Visszaad egy, a(z) System.Drawing.Icon típusú lokalizált erőforrást.
    /// </summary>
    internal static System.Drawing.Icon GetIconOne() {
        object obj = GetResourceManager().GetObject("folder", resourceCulture);
        return ((System.Drawing.Icon)(obj));
    }
    
    /// <summary>
    ///   Visszaad egy, a(z) System.Drawing.Icon típusú lokalizált erőforrást.
    /// </summary>
    internal static System.Drawing.Icon GetIconTwo() {
        object obj = GetResourceManager().GetObject("folder-empty", resourceCulture);
        return ((System.Drawing.Icon)(obj));
    }
    
    /// <summary>
    ///   Visszaad egy, a(z) System.Drawing.Icon típusú lokalizált erőforrást.
    /// </summary>
    internal static System.Drawing.Icon GetIconThree() {
        object obj = GetResourceManager().GetObject("folder-out", resourceCulture);
        return ((System.Drawing.Icon)(obj));
    }
    
    /// <summary>
    ///   Visszaad egy, a(z) System.Drawing.Icon típusú lokalizált erőforrást.
    /// </summary>
    internal static System.Drawing.Icon GetIconFour() {
        object obj = GetResourceManager().GetObject("folder-refresh", resourceCulture);
        return ((System.Drawing.Icon)(obj));
    }
    
    /// <summary>
    ///   Visszaad egy, a(z) System.Drawing.Icon típusú lokalizált erőforrást.
    /// </summary>
    internal static System.Drawing.Icon GetIconFive() {
        object obj = GetResourceManager().GetObject("Folders", resourceCulture);
        return ((System.Drawing.Icon)(obj));
    }
    
    /// <summary>
    ///   Visszaad egy, a(z) System.Drawing.Icon típusú lokalizált erőforrást.
    /// </summary>
    internal static System.Drawing.Icon GetIconSix() {
        object obj = GetResourceManager().GetObject("Folders---Copy", resourceCulture);
        return ((System.Drawing.Icon)(obj));
    }
    
    /// <summary>
    ///   Visszaad egy, a(z) System.Drawing.Icon típusú lokalizált erőforrást.
    /// </summary>
    internal static System.Drawing.Icon GetIconSeven() {
        object obj = GetResourceManager().GetObject("Policy", resourceCulture);
        return ((System.Drawing.Icon)(obj));
    }
    
    /// <summary>
    ///   Visszaad egy, a(z) (Bitmap) típusú lokalizált erőforrást.
    /// </summary>
    internal static System.Drawing.Bitmap GetBitmapFive() {
        object obj = GetResourceManager().GetObject("WarningIcon", resourceCulture);
        return ((System.Drawing.Bitmap)(obj));
    }
}
