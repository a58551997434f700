/*
 * Stores one configuration entry for an ExecutionPlugin: the link's id and a navigation reference
 * to it, plus a ContentType string and a string Value. Every setter calls OnPropertyChanged with
 * the previous value, and only when the new value differs. The navigation reference is excluded
 * from JSON, so a serialized entry carries only ExecutionPlugin_ID.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Matrix.Shared.Interfaces;
using Newtonsoft.Json;

namespace Matrix.Shared.Models
{
    /// <summary>
    /// Represent the Configuration use in a plugin with a key/value pair for the configuration
    /// </summary>
    /// <seealso cref="Models.EntityBase" />
    /// <seealso cref="Interfaces.IDynamicValue" />
    public class Configuration : EntityBase, IDynamicValue
    {
        #region ProprietyChanged Fields

        /// <summary>
        /// Backs ExecutionPlugin_ID, the id of the owning ExecutionPlugin link.
        /// </summary>
        private string _Plugin_ID;

        private ExecutionPlugin _Plugin;

        private string _ContentType;

        private string _Value;

        #endregion ProprietyChanged Fields

        #region ProprietyChanged Properties

        [ForeignKey("ExecutionPlugin_ID")]
        public string ExecutionPlugin_ID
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
        public ExecutionPlugin Plugin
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


        public string ContentType
        {
            get
            {
                return _ContentType;

            }
            set
            {
                if (_ContentType != value)
                {
                    string old = _ContentType;
                    _ContentType = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Value is kept as a plain string; nothing here converts or checks it against ContentType.
        /// </summary>
        public string Value
        {
            get
            {
                return _Value;

            }
            set
            {
                if (_Value != value)
                {
                    string old = _Value;
                    _Value = value;
                    OnPropertyChanged(old);
                }
            }
        }

        #endregion ProprietyChanged Properties
    }
}
