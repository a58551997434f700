/*
 * Popup that collects a product key and shows a status message; it binds to itself and closes with
 * the entered key on Done, or null on Cancel.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace Matrix.View.Popup.Settings.Views.Resources;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ActivateMetacomPopup : Matrix.View.Controls.MatrixPopup, INotifyPropertyChanged
{
    public String LicenseStatusMessage { get; set; }

    private string _productKey;
    public string ProductKey
    {
        get => _productKey;
        set
        {
            // An unchanged value raises no PropertyChanged.
            if (_productKey == value)
                return;

            _productKey = value;
            OnPropertyChanged();
        }
    }

    public ActivateMetacomPopup(String statusMessage)
    {
        BindingContext = this;
        // This property raises no change notification, so it is set before InitializeComponent
        // builds the bound view.
        LicenseStatusMessage = statusMessage;
        InitializeComponent();
    }

    private void CancelReactiveLayout_Tapped(object sender, EventArgs e)
    {
        Dismiss(null);
    }

    private void DoneReactiveLayout_Tapped(object sender, EventArgs e)
    {
        // Passes null if no key was ever entered.
        Dismiss(ProductKey);
    }
}
