/*
 * Shows a popup of file names and lets a caller await the choice: PopupClosedTask completes with
 * the tapped file's name, or null on cancel, and then the popup is dismissed. The container binds
 * to the file list, and each tapped item supplies its name through its binding context.
 */
using Matrix.View.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SelectUserFilePopup : MatrixPopup
{
    public Task<string> PopupClosedTask => _taskCompletionSource.Task;

    private readonly TaskCompletionSource<string> _taskCompletionSource;

    public SelectUserFilePopup(string title, IEnumerable<string> files, bool hasCancelButton)
    {
        InitializeComponent();

        _taskCompletionSource = new();

        CancelButton.IsVisible = hasCancelButton;

        TitleLabel.Text = title;
        FileButtonsContainer.BindingContext = files;
    }

    private void File_Tapped(object sender, EventArgs e)
    {
        // Taps on anything that is not a ReactiveLayout bound to a string are ignored, and the
        // popup stays open.
        if (sender is ReactiveLayout reactiveLayout &&
            reactiveLayout.BindingContext is string fileName)
        {
            // TrySetResult keeps only the first result, so a second tap during dismissal does not
            // throw.
            _taskCompletionSource.TrySetResult(fileName);
            ClosePopup();
        }
    }

    private void Cancel_Tapped(object sender, EventArgs e)
    {
        _taskCompletionSource.TrySetResult(null);
        ClosePopup();
    }

    private void ClosePopup()
    {
        Dismiss(null);
    }
}
