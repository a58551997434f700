/*
 * Base content view for controls. It holds five binder strings and value, image and context
 * objects as plain settable properties, and its disposal and focus do nothing.
 */
using Matrix.Shared.Interfaces;
using System;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls
{
    public class IControlBase : ContentView, IControl, IDisposable
    {
        public string Binder { get; set; }
        public string Binder1 { get; set; }
        public string Binder2 { get; set; }
        public string Binder3 { get; set; }
        public string Binder4 { get; set; }
        public object Value { get; set; }
        public object ControlImage { get; set; }
        public object Context { get; set; }

        public IControlBase()
        {

        }
        /// <summary>
        /// Does nothing here; subclasses can override it to release their own resources.
        /// </summary>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Explicit implementation, so calling Focus through an IControl reference does nothing.
        /// </summary>
        void IControl.Focus()
        {
        }
    }
}
