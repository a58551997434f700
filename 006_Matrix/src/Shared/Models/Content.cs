/*
 * Holds one piece of cell content as a string Value tagged with a ContentType string. It is linked
 * to its owning Cell by id and by a reference that JSON serialization skips. Setters call
 * OnPropertyChanged with the previous value, and only on an actual change. Changes to Value and
 * ContentType are also broadcast through Xamarin.Forms MessagingCenter, so subscribers elsewhere
 * can react without holding a reference to the Content.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Events;
using System;

using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

using Xamarin.Forms;

namespace Matrix.Shared.Models
{
    /// <summary>
    /// Rapresent the single content that is contained inside a Cell, the content can be media (image or audio or video or bit of code) or text
    /// </summary>
    /// <seealso cref="Interfaces.IContentType" />
    /// <seealso cref="Models.EntityBase" />
    public class Content : EntityBase, IContentType
    {
        #region ProprietyChanged Fields
        private string _Cell_ID;

        private Cell _Cell;

        private string _Value;

        private string _ContentType;

        #endregion  ProprietyChanged Fields

        #region ProprietyChanged Properties

        [ForeignKey("Cell_ID")]
        public string Cell_ID
        {
            get
            {
                return _Cell_ID;
            }
            set
            {
                if (_Cell_ID != value)
                {
                    string old = _Cell_ID;
                    _Cell_ID = value;
                    OnPropertyChanged(old);
                }
            }
        }

        [JsonIgnore]
        public Cell Cell
        {
            get
            {
                return _Cell;
            }
            set
            {
                if (_Cell != value)
                {
                    var old = _Cell;
                    _Cell = value;
                    OnPropertyChanged(old);
                }
            }
        }


        public string Value
        {
            get
            {
                return this._Value;
            }
            set
            {
                if (this._Value != value)
                {
                    string old = this._Value;

                    _Value = value;

                    OnPropertyChanged(old);
                    // Sent after OnPropertyChanged, with this Content as sender under the message
                    // ContentValueChanged. The args carry both the old and the new value: changing
                    // "a" to "b" sends old "a" and new "b". Subscribers must subscribe with
                    // Content as the sender type and PropertyValueChangedEventArgs as the args
                    // type to receive it.
                    MessagingCenter.Send(this, "ContentValueChanged", new PropertyValueChangedEventArgs(old, value));
                }
            }
        }

        /// <summary>
        /// Gets or sets the Content-Type of the Content.
        /// </summary>
        /// <value>
        /// The Media-Type.
        /// </value>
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
                    // Uses a different message name and args type (CustomPropertyChangedEventArgs,
                    // with the property name) from Value changes, so a subscriber to one message
                    // does not receive the other.
                    MessagingCenter.Send(this, "ContentTypeChanged", new CustomPropertyChangedEventArgs("ContentType", old, value));
                }
            }
        }

        #endregion ProprietyChanged Properties
    }
}
