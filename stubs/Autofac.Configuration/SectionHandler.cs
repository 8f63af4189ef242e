// Stand-in for Autofac.Configuration: the .config section that lists the components and modules.
using System.Configuration;

namespace Autofac.Configuration
{
    /// <summary>
    /// The &lt;autofac defaultAssembly="..."&gt; section: &lt;components&gt; with
    /// &lt;component type="..." service="..." instance-scope="single-instance|per-dependency|per-lifetime-scope" /&gt;
    /// and &lt;modules&gt; with &lt;module type="..." /&gt;.
    /// </summary>
    public class SectionHandler : ConfigurationSection
    {
        public const string DefaultSectionName = "autofac";

        [ConfigurationProperty("defaultAssembly", IsRequired = false)]
        public string DefaultAssembly => (string)this["defaultAssembly"];

        [ConfigurationProperty("components", IsRequired = false)]
        public ComponentElementCollection Components => (ComponentElementCollection)this["components"];

        [ConfigurationProperty("modules", IsRequired = false)]
        public ModuleElementCollection Modules => (ModuleElementCollection)this["modules"];
    }

    public class ComponentElement : ConfigurationElement
    {
        [ConfigurationProperty("type", IsRequired = true)]
        public string Type => (string)this["type"];

        [ConfigurationProperty("service", IsRequired = false)]
        public string Service => (string)this["service"];

        [ConfigurationProperty("instance-scope", IsRequired = false)]
        public string InstanceScope => (string)this["instance-scope"];

        [ConfigurationProperty("name", IsRequired = false)]
        public string Name => (string)this["name"];

        /// <summary>
        /// Constructor arguments by name: &lt;parameters&gt;&lt;parameter name="..." value="..." /&gt;.
        /// </summary>
        [ConfigurationProperty("parameters", IsRequired = false)]
        public ParameterElementCollection Parameters => (ParameterElementCollection)this["parameters"];
    }

    public class ParameterElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name => (string)this["name"];

        [ConfigurationProperty("value", IsRequired = true)]
        public string Value => (string)this["value"];
    }

    [ConfigurationCollection(typeof(ParameterElement), AddItemName = "parameter")]
    public class ParameterElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() => new ParameterElement();

        protected override object GetElementKey(ConfigurationElement element) => ((ParameterElement)element).Name;

        public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;

        protected override string ElementName => "parameter";
    }

    public class ModuleElement : ConfigurationElement
    {
        [ConfigurationProperty("type", IsRequired = true)]
        public string Type => (string)this["type"];
    }

    [ConfigurationCollection(typeof(ComponentElement), AddItemName = "component")]
    public class ComponentElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() => new ComponentElement();

        // Components may repeat a type (one per service), so each element is its own key.
        protected override object GetElementKey(ConfigurationElement element) => element;

        public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;

        protected override string ElementName => "component";
    }

    [ConfigurationCollection(typeof(ModuleElement), AddItemName = "module")]
    public class ModuleElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement() => new ModuleElement();

        protected override object GetElementKey(ConfigurationElement element) => element;

        public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;

        protected override string ElementName => "module";
    }
}
