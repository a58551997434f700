/*
 * Holds a PDF location or path as the string Source and reports every change of it through the
 * SourceChanged event. This class draws nothing itself; whatever subscribes to the event does the
 * work.
 */
using System;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class PdfView : ContentView
    {
        #region Event

        public event EventHandler<string> SourceChanged;

        #endregion

        #region Properties

        /// <summary>
        /// BindableProperty invokes this callback only when the new value differs from the old one;
        /// the new value is then raised through SourceChanged, and it may be null.
        /// </summary>
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(
                "Source",
                typeof(string),
                typeof(PdfView),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var control = (PdfView)bindable;
                    control.OnSourceChanged((string)newValue);
                });

        public string Source
        {
            get { return (string)this.GetValue(SourceProperty); }
            set { this.SetValue(SourceProperty, value); }
        }
        private void OnSourceChanged(string value)
        {
            SourceChanged?.Invoke(this, value);
        }

        #endregion
    }
}
