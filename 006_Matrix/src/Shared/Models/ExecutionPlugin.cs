/*
 * Links a Plugin definition to an owning entity by id and keeps that link's configuration entries.
 * It also manages the static StaticPlugins list of live IPlugin instances. When the Plugin
 * property changes, the OnPropertyChanged override removes the live instance of a replaced
 * single-instance plugin. It then creates, initializes and registers an instance for the new
 * plugin if none with its ID exists. Because the list is static, every ExecutionPlugin pointing at
 * the same single-instance Plugin shares one IPlugin, and replacing Plugin on any one of them
 * removes that shared instance for all.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Matrix.Shared.Models
{
    /// <summary>
    /// Link table beetwenn Plugin and (Cell or CellContainer or Grid)
    /// </summary>
    /// <seealso cref="Models.EntityBase" />
    public class ExecutionPlugin : EntityBase
    {
        #region ProprietyChanged Fields

        private string _Plugin_ID;

        private Plugin _Plugin;

        private string _Entity_ID;

        private TableSource<Configuration> _Configurations;

        private EntityBase _Entity;

        #endregion ProprietyChanged Fields

        #region ProprietyChanged Properties

        /// <summary>
        /// The Intstance ID
        /// </summary>
        /// <value>
        /// The Plugin_ID.
        /// </value>
        public string Plugin_ID
        {
            get
            {
                return _Plugin_ID;
            }
            set
            {
                if (_Plugin_ID != value)
                {
                    string old = _Plugin_ID;
                    _Plugin_ID = value;
                    OnPropertyChanged(old);
                }
            }
        }
        [JsonIgnore]
        public Plugin Plugin
        {
            get
            {
                return _Plugin;

            }
            set
            {
                if (_Plugin != value)
                {
                    var old = _Plugin;
                    _Plugin = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Id of the entity this link belongs to; Entity is the matching reference and, like Plugin
        /// and Configurations, is excluded from JSON.
        /// </summary>
        [ForeignKey("Entity_ID")]
        public string Entity_ID
        {
            get
            {
                return _Entity_ID;
            }
            set
            {
                if (_Entity_ID != value)
                {
                    string old = _Entity_ID;
                    _Entity_ID = value;
                    OnPropertyChanged(old);
                }
            }
        }

        [JsonIgnore]
        public TableSource<Configuration> Configurations
        {
            get
            {

                return this._Configurations;

            }
            set
            {
                if (this._Configurations != value)
                {
                    var old = this._Configurations;
                    this._Configurations = value;
                    OnPropertyChanged(old);
                }
            }
        }
        [JsonIgnore]
        public EntityBase Entity
        {
            get
            {

                return this._Entity;

            }
            set
            {
                if (this._Entity != value)
                {
                    var old = this._Entity;
                    this._Entity = value;
                    OnPropertyChanged(old);
                }
            }
        }

        #endregion ProprietyChanged Properties

        #region notmapped
        /// <summary>
        /// Gets or sets the associated cell (helper only)
        /// </summary>
        /// <value>
        /// The cell.
        /// </value>
        public Cell Cell { get; set; }

        /// <summary>
        /// Gets or sets the grid.
        /// </summary>
        /// <value>
        /// The grid.
        /// </value>
        public Grid Grid { get; set; }

        

        /// <summary>
        /// Gets static plugins instances
        /// </summary>
        /// <value>
        /// The static instances.
        /// </value>
        [NotMapped]
        internal static List<IPlugin> StaticPlugins { get; set; }
        #endregion notmapped

        /// <summary>
        /// The static constructor creates StaticPlugins before any instance or the PluginExtension
        /// methods first read it.
        /// </summary>
        static ExecutionPlugin()
        {
            StaticPlugins = new List<IPlugin>();
        }

        public override void OnPropertyChanged(object oldValue, [CallerMemberName] string propertyName = null)
        {
            // Only changes to Plugin touch the shared instance list; every other property goes
            // straight to the base notification.
            if (propertyName == nameof(Plugin))
            {
                // Removal happens only when the replaced plugin was single-instance, and is
                // matched by that old Plugin's ID; other instance types are not looked up.
                if (oldValue != null && ((Plugin)oldValue).PluginIstanceType == PluginIstanceType.Single)
                {
                    IPlugin p = StaticPlugins.FirstOrDefault(w => oldValue != null && ((Plugin)oldValue).ID == w.ID);

                    if (p != null)
                    {
                        StaticPlugins.Remove(p);
                    }
                }

                // Creation is skipped when an IPlugin with the same ID is already registered, so
                // several links to one single-instance Plugin share one object. Init runs before
                // Add, so the list only receives initialized instances.
                if (Plugin != null && Plugin.PluginIstanceType == PluginIstanceType.Single && StaticPlugins.FirstOrDefault(w => Plugin != null && Plugin.ID == w.ID) == null)
                {
                    IPlugin plugin = Plugin.CreateMaterialIstance();

                    plugin.Init();

                    StaticPlugins.Add(plugin);
                }

            }
            // The base notification runs after the list is updated, so listeners reacting to a
            // Plugin change find the new shared instance already registered.
            base.OnPropertyChanged(oldValue, propertyName);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionPlugin"/> class.
        /// </summary>
        public ExecutionPlugin()
        {
            // Sets the field directly rather than the property, so construction raises no change
            // notification, unlike Cell's constructor.
            this._Configurations = new TableSource<Configuration>();
        }
    }
}
