/*
 * Shows a rename prompt seeded with the given name, and closes with the entry's text when Done is
 * tapped or with null when Cancel is tapped.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RenameEntityPopup
    {
        string text { get; }

        public RenameEntityPopup(string name)
        {
            text = name;
            // The bare name string is the binding context, set before the XAML loads.
            BindingContext = text;
            InitializeComponent();
        }

        void CancelReactiveLayout_Tapped(object sender, EventArgs e)
        {
            Dismiss(null);
        }

        void DoneReactiveLayout_Tapped(object sender, EventArgs e)
        {
            Dismiss(NameEntry.Text);
        }
    }
}
