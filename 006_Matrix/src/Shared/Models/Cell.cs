/*
 * Models one grid cell as a change-notifying entity that links to its owning CellContainer both by
 * id and by reference, and holds observable lists of Content items and ExecutionPlugin links. Each
 * setter calls OnPropertyChanged with the previous value, and only when the new value differs, so
 * assigning the same value raises nothing. The container reference and both lists are left out of
 * JSON, so a serialized cell carries its container id and plugin tags but not the related objects.
 * The constructor fills both lists with empty TableSource instances.
 */
using Matrix.Shared.Utility;
using System.Collections.Generic;

using System.ComponentModel.DataAnnotations.Schema;

using Newtonsoft.Json;

namespace Matrix.Shared.Models
{
    /// <summary>
    /// Represents the single cell containing list of Content either Medias (Images, Video, Audio) or Text
    /// </summary>
    /// <seealso cref="Models.EntityBase" />
    public class Cell : EntityBase
    {
        #region ProprietyChanged Fields
        private string _CellContainer_ID;

        private CellContainer _CellContainer;

        private TableSource<Content> _Contents;

        private TableSource<ExecutionPlugin> _ExecutionPlugins;


        #endregion ProprietyChanged Fields

        #region ProprietyChanged Properties

        [ForeignKey("CellContainer_ID")]
        public string CellContainer_ID
        {
            get
            {
                return _CellContainer_ID;
            }
            set
            {
                // String comparison is by value, so assigning an equal id raises no notification;
                // the replaced id is what OnPropertyChanged receives.
                if (_CellContainer_ID != value)
                {
                    string old = _CellContainer_ID;
                    _CellContainer_ID = value;
                    OnPropertyChanged(old);
                }
            }
        }
        /// <summary>
        /// Get or set the CellContainer
        /// </summary>
        [JsonIgnore]
        public CellContainer CellContainer
        {
            get
            {
                return _CellContainer;
            }
            set
            {
                if (_CellContainer != value)
                {
                    var old = _CellContainer;
                    _CellContainer = value;
                    OnPropertyChanged(old);
                }
            }
        }


        /// <summary>
        /// Gets or sets the contents.
        /// </summary>
        /// <value>
        /// The contents.
        /// </value>
        [JsonIgnore]
        public TableSource<Content> Contents
        {
            get
            {
                return _Contents;
            }
            set
            {
                if (_Contents != value)
                {
                    var old = _Contents;
                    _Contents = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Gets or sets the execution plugins.
        /// </summary>
        /// <value>
        /// The execution plugins.
        /// </value>
        [JsonIgnore]
        public TableSource<ExecutionPlugin> ExecutionPlugins
        {
            get
            {
                return _ExecutionPlugins;
            }
            set
            {
                if (_ExecutionPlugins != value)
                {
                    var old = _ExecutionPlugins;
                    _ExecutionPlugins = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so PluginTags reads non-null until something
        /// assigns null to it.
        /// </summary>
        private string _pluginTags = "";
        /// <summary>
        /// Gets the plugin tags.
        /// </summary>
        /// <value>
        /// The plugin tags.
        /// </value>
        public string PluginTags
        {
            get
            {
                return _pluginTags;

            }
            set
            {
                if (_pluginTags != value)
                {
                    string old = _pluginTags;
                    _pluginTags = value;
                    OnPropertyChanged(old);
                }
            }
        }

        #endregion ProprietyChanged Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="Cell"/> class.
        /// </summary>
        public Cell()
        {
            // Init assigns Contents before ExecutionPlugins is set. Both assignments go through
            // the setters, so each raises a change notification with a null old value during
            // construction.
            Init();
            ExecutionPlugins = new TableSource<ExecutionPlugin>();
        }

        private async void Init()
        {

            this.Contents = new TableSource<Content>();
        }

        #region NotMapped
        /// <summary>
        /// Plain auto-properties with no change notification, unlike the properties above.
        /// </summary>
        public System.Collections.Generic.ICollection<Plugin> Plugins { get; set; }

        public string Cell_StyleId { get; set; }
        #endregion NotMapped
    }
}
