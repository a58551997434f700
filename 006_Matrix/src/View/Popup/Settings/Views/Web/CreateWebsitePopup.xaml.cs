/*
 * Shows a popup whose bindings use the given WebsitesInfo, and closes it with that same object on
 * Done or with null on Cancel.
 */
using Matrix.View.Controls;
using Matrix.Shared.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup.Settings.Views.Web;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CreateWebsitePopup : MatrixPopup
{
    WebsitesInfo websiteInfo { get; }

    public CreateWebsitePopup(WebsitesInfo websiteInfo)
    {
        this.websiteInfo = websiteInfo;

        InitializeComponent();

        BindingContext = websiteInfo;
    }

    /// <summary>
    /// The caller can tell Cancel from Done because the result is null.
    /// </summary>
    void CancelReactiveLayout_Tapped(object sender, EventArgs e) => Dismiss(null);

    void DoneReactiveLayout_Tapped(object sender, EventArgs e) => Dismiss(websiteInfo);
}
