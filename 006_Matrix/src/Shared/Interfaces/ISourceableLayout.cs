using System.Collections;
using Xamarin.Forms;

namespace Matrix.Shared.Interfaces;

/// <summary>
/// Layout built from an items source and a template, like a list view.
/// </summary>
public interface ISourceableLayout
{
    IList ItemsSource { get; set; }
    DataTemplate ItemTemplate { get; set; }
    /// <summary>
    /// Assign the templates to the child elements in this Layout, only if there are no children present
    /// </summary>
    /// <returns></returns>
    bool SetSourceChildren();

}
