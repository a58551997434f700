/*
 * Adds an Attachments bindable property to the email writer view, whose change callback hands the
 * new list to DisplayAttachments, and routes the player interface's BindingContext to the view's
 * own.
 */
using MimeKit;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Newtonsoft.Json;
using Matrix.Shared.Interfaces;
using Matrix.View.Controls.IControls.DEmail;
using MimeKit.Text;
using Matrix.Shared.Models;
using Xamarin.Forms.Shapes;

namespace Matrix.View.Controls.IControls.DEmail.EmailWriter
{
    public partial class EmailWriter : ContentView, IControl, IDisposable, IPlayerIControl
    {

        /// <summary>
        /// Typed as IList with a null default, but the callback casts to
        /// IEnumerable&lt;MimeEntity&gt;, so a bound value must implement both; null passes through
        /// as null.
        /// </summary>
        public static readonly BindableProperty AttachmentsProperty
            = BindableProperty.Create(
                "Attachments",
                typeof(IList),
                typeof(EmailWriter),
                null,
                BindingMode.OneWay,
                null,
                (bindable, value, newValue) => { ((EmailWriter)bindable).DisplayAttachments((IEnumerable<MimeEntity>)newValue); });

        /// <summary>
        /// Reads and writes the view's own BindingContext, so setting it through the interface
        /// rebinds this view.
        /// </summary>
        object IPlayerIControl.BindingContext { get => base.BindingContext; set => base.BindingContext = value; }
    }
}
