/*
 * Looks up a resource by key on this view and its parent elements first, then in the application's
 * resources, and throws if neither has it.
 */
namespace Matrix.View.Editor;
using System.Collections.Generic;
using Syncfusion.XForms.ComboBox;
using Matrix.View.Controls;
using Xamarin.Forms.Shapes;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;

public partial class StructureSetsView : DisposableContent
{

    private object FindStaticResource(string key)
    {
        // The first match wins, so a key defined on this view hides the same key on any parent.
        for (Element element = this; element != null; element = element.Parent)
        {
            if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value))
                return value;
        }

        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            return appValue;

        // Reached only when no element in the chain and no application resource holds the key.
        throw new KeyNotFoundException($"Static resource '{key}' not found.");
    }
}
