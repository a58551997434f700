/*
 * Groups type metadata for a control: its own type plus editor, view-model and source types, a
 * short name, an image string, an enabled flag and a collection of Description attributes, each
 * pairing a language with text. Every property is marked NotMapped, so Entity Framework neither
 * stores nor loads any of them, and they must be filled in code after an instance is created or
 * read. Each setter calls OnPropertyChanged with the previous value, and only when the value
 * changes. A new instance starts enabled, with an empty descriptions collection.
 */
using Matrix.Shared.Interfaces;
using System;

using System.ComponentModel.DataAnnotations.Schema;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace Matrix.Shared.Models
{
    /// <summary>
    /// Represent a CellControl configuration
    /// </summary>
    /// <seealso cref="Models.EntityBase" />
    public class IControlInfo : EntityBase
    {
        #region NotMapped
        private Type _Type;

        [NotMapped]
        public Type Type
        {
            get
            {
                return _Type;
            }
            set
            {
                // The runtime keeps one Type object per type, so assigning the same type again
                // compares equal and raises nothing.
                if (_Type != value)
                {
                    Type old = _Type;
                    _Type = value;
                    OnPropertyChanged(old);
                }
            }
        }

        private Type _EditorType;

        [NotMapped]
        public Type EditorType
        {
            get
            {
                return _EditorType;

            }
            set
            {
                if (_EditorType != value)
                {
                    var old = _EditorType;
                    _EditorType = value;
                    OnPropertyChanged(old);
                }
            }
        }

        private Type _ViewModelType;

        [NotMapped]
        public Type ViewModelType
        {
            get
            {
                return _ViewModelType;

            }
            set
            {
                if (_ViewModelType != value)
                {
                    var old = _ViewModelType;
                    _ViewModelType = value;
                    OnPropertyChanged(old);
                }
            }
        }


        private Type _SourceType;

        [NotMapped]
        public Type SourceType
        {
            get
            {
                return _SourceType;

            }
            set
            {
                if (_SourceType != value)
                {
                    var old = _SourceType;
                    _SourceType = value;
                    OnPropertyChanged(old);
                }
            }
        }

        private string _ShortName;

        [NotMapped]
        public string ShortName
        {
            get
            {
                return _ShortName;

            }
            set
            {
                if (_ShortName != value)
                {
                    string old = _ShortName;
                    _ShortName = value;
                    OnPropertyChanged(old);
                }
            }
        }


        /// <summary>
        /// Replacing the whole collection goes through the setter and notifies. Adding or removing
        /// items raises only the collection's own events, not this entity's OnPropertyChanged.
        /// </summary>
        private ObservableCollection<Description> _Descriptions;

        /// <summary>
        /// Gets or sets the descriptions.
        /// </summary>
        /// <value>
        /// The descriptions.
        /// </value>
        [NotMapped]
        public ObservableCollection<Description> Descriptions
        {
            get
            {
                return _Descriptions;

            }
            set
            {
                if (_Descriptions != value)
                {
                    var old = _Descriptions;
                    _Descriptions = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Kept as a plain string; nothing here loads or validates it.
        /// </summary>
        private string _controlImage;

        /// <summary>
        /// Gets or sets the control image.
        /// </summary>
        /// <value>
        /// The control image.
        /// </value>
        [NotMapped]
        public string ControlImage
        {
            get
            {
                return _controlImage;

            }
            set
            {
                if (_controlImage != value)
                {
                    string old = _controlImage;
                    _controlImage = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// The field defaults to false, but the constructor sets IsEnabled to true.
        /// </summary>
        private bool _isEnabled;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        [NotMapped]
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                if (_isEnabled != value)
                {
                    var old = _isEnabled;
                    _isEnabled = value;
                    OnPropertyChanged(old);
                }
            }
        }

        #endregion NotMapped

        public IControlInfo()
        {
            // Both assignments go through the setters, so construction raises a false-to-true
            // change for IsEnabled and a change with a null old value for Descriptions.
            IsEnabled = true;
            Descriptions = new ObservableCollection<Description>();
        }
    }
}
