using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace CharDetSharp.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal sealed class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager(typeof(Resources));
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string NegativeArgument
        {
            get { return ResourceManager.GetString("NegativeArgument", resourceCulture); }
        }

        internal static string NullArgument
        {
            get { return ResourceManager.GetString("NullArgument", resourceCulture); }
        }

        internal static string AdditionalError1
        {
            get { return ResourceManager.GetString("AdditionalError1", resourceCulture); }
        }

        internal static string AdditionalError2
        {
            get { return ResourceManager.GetString("AdditionalError2", resourceCulture); }
        }
    }
}
