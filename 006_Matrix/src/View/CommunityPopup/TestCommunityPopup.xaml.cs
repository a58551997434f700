/*
 * Code-behind for a Community Toolkit popup whose button click closes it and returns a fixed
 * string as its result.
 */
using System;
using Matrix.View.Controls;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.CommunityPopup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestCommunityPopup : Xamarin.CommunityToolkit.UI.Views.Popup
    {
        public TestCommunityPopup()
        {
            InitializeComponent();
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            // Dismiss closes the popup and gives this string to any code awaiting the popup's
            // result.
            Dismiss("a tutti");
        }
    }
}
