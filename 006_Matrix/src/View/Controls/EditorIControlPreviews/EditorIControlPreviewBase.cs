/*
 * Base Xamarin.Forms view for editor previews; its IControl focus and Dispose are empty no-ops,
 * and subclasses can override the virtual Dispose.
 */
using System;
using Matrix.Shared.Interfaces;
using Xamarin.Forms;

namespace Matrix.View.Controls.EditorIControlPreviews
{
    public class EditorIControlPreviewBase : ContentView, IEditorIControlPreview, IControl, IDisposable
    {
        public EditorIControlPreviewBase()
        {
        }

        void IControl.Focus()
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
