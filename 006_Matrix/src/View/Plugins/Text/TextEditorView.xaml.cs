/*
 * A popup page that exposes its binding context through IView and gives its command list one
 * template for ordinary items and another for the selected item.
 */
using Matrix.Shared.Interfaces;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Text;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TextEditorView : PopupPage, IView
{
    /// <summary>
    /// Reads and writes go straight to BindingContext, so setting Context rebinds the whole page.
    /// </summary>
    public object Context
    {
        get
        {
            return BindingContext;
        }
        set
        {
            BindingContext = value;
        }
    }
    public Action OnCloseAction { get; set; }

    public TextEditorView()
    {
        // Must run first, because CommandsList is only assigned once the XAML is loaded.
        InitializeComponent();
        CommandsList.ItemTemplate = CreateCardTemplate();
        CommandsList.SelectedItemTemplate = CreateSelectedCardTemplate();
    }


    private void NextButtonClicked(object sender, EventArgs e)
    {
    }

    private void UndoButtonClicked(object sender, EventArgs e)
    {
    }
}
