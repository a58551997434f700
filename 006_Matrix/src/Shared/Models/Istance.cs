using System;

namespace Matrix.Shared.Models
{
    /// <summary>
    /// Attribute that indication if a plugin is instanciable more than one time or just one time
    /// </summary>
    /// <seealso cref="System.Attribute" />
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public class IstanceType : Attribute
    {
        /// <summary>
        /// The configuration type defaults to "string", the same default CheckPlugins uses when the
        /// attribute is absent.
        /// </summary>
        private PluginIstanceType type;
        private string configurationType;

        /// <summary>
        /// Initializes a new instance of the <see cref="IstanceType"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="configurationType">Type of the configuration.</param>
        public IstanceType(PluginIstanceType type, string configurationType = "string")
        {
            this.type = type;
            this.configurationType = configurationType;
        }

        public IstanceType(PluginIstanceType type, Type configurationType) : this(type, configurationType.FullName)
        {
        }

        public PluginIstanceType getType()
        {
            return type;
        }
        public string getConfigurationType()
        {
            return configurationType;
        }
    }

    /// <summary>
    /// Several descriptions are allowed per class, for example one per language.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public class Description : Attribute
    {
        public string Language { get; set; }
        public string Text { get; set; }

        public Description(string language, string Text)
        {
            this.Language = language;
            this.Text = Text;
        }
    }
}
