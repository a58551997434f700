/*
 * A confirmation popup whose tap handlers close it, returning true from the delete handler and
 * null from the cancel handler.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteEntityPopup : Controls.MatrixPopup
    {
        public DeleteEntityPopup()
        {
            InitializeComponent();
        }

        private void cancelTapped(object sender, EventArgs e)
        {
            // Cancel returns null, not false, so callers should check for true.
            Dismiss(null);
        }

        private void deleteTapped(object sender, EventArgs e)
        {
            Dismiss(true);
        }
    }
}
