/*
 * Holds the state a left-hand panel binds to: the active editor, whether the text-and-image panel
 * shows, and two child view models. Each setter stores the new value and raises a change
 * notification named after its property, but skips it when the value is unchanged.
 * SelectionImageMode just holds a text and two image values.
 */
using System;
using Xamarin.Forms;

namespace Matrix.Shared.ViewModels
{
    public class SelectionImageMode
    {
        public string Text { get; set; }
        public string Image { get; set; }
        public string SecondImage { get; set; }
    }

    public class LeftPanelViewModel:Xamarin.Forms.View
    {
        private Object _activeEditor;
        private Boolean _isTextImagePanelVisible;
        private TextImageViewModel _textImageViewModel;
        private ContentsViewModel _controlViewModel;

        public object ActiveEditor
        {
            get
            {
                // Bindings receive the stored object itself, or null when unset.
                return _activeEditor;
            }
            set
            {
                // Object == compares references, so two boxed copies of an equal value type still
                // count as a change and notify.
                if (_activeEditor == value) return;
                _activeEditor = value;
                OnPropertyChanged(nameof(ActiveEditor));
            }
        }

        public bool IsTextImagePanelVisible
        {
            get => _isTextImagePanelVisible;
            set
            {
                // Assigning the current flag again returns early, so bindings see no redundant
                // change.
                if (_isTextImagePanelVisible == value) return;
                _isTextImagePanelVisible = value;
                OnPropertyChanged(nameof(IsTextImagePanelVisible));
            }
        }

        public TextImageViewModel TextImageViewModel
        {
            get => _textImageViewModel;
            set
            {
                if (_textImageViewModel == value) return;

                _textImageViewModel = value;
                // nameof keeps the raised name equal to the property name, which bindings need in
                // order to match the change.
                OnPropertyChanged(nameof(TextImageViewModel));
            }
        }

        public ContentsViewModel ControlViewModel
        {
            get => _controlViewModel;
            set
            {
                if (_controlViewModel == value) return;

                _controlViewModel = value;
                OnPropertyChanged(nameof(ControlViewModel));
            }
        }

        public LeftPanelViewModel()
        {
        }

        public void Refresh()
        {
        }
    }
}
