/*
 * Builds, in code, the cell views for a name list and a font-family list, looking up static
 * resources in a supplied array of parent elements before falling back to application resources.
 * Each template's LoadDataTemplate returns a new view on every call. Callers set parentValues, and
 * root for the font template, before loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Matrix.Helpers;
using Matrix.Resources;
using Matrix.Shared.Enums;
using Matrix.Shared.Services;
using Matrix.Shared.ViewModels;
using Matrix.View;
using Matrix.View.Controls;
using Matrix.View.Controls.CustomGrid;
using Matrix.View.Controls.IControls;
using Matrix.View.Controls.IControls.DPrediction;
using MimeKit;
using SkiaSharp;
using Syncfusion.ListView.XForms;
using Syncfusion.ListView.XForms.Control;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{ 
    public partial class GridEditorView : DisposableContent
    {
        /// <summary>
        /// Parents are searched in array order, so the first element whose resource dictionary
        /// holds the key wins. A null array goes straight to application resources. A key found
        /// nowhere throws KeyNotFoundException rather than returning null, because the callers cast
        /// the result directly.
        /// </summary>
        private static object FindStaticResource(object[] parentValues, string key)
        {
            foreach (var parent in parentValues ?? Array.Empty<object>())
            {
                if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                    return value;
            }
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                return appValue;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        private sealed class NameCellTemplate
        {
            internal object[] parentValues;

            internal object LoadDataTemplate()
            {
                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Binds to the Name property of the row's binding context.
                nameLabel.SetBinding(Label.TextProperty, "Name");

                var container = new ContentView
                {
                    BackgroundColor = (Color)FindStaticResource(parentValues, "SecondaryColorLightTheme"),
                    Content = nameLabel
                };

                return new ViewCell { View = container };
            }
        }

        private sealed class FontFamilyItemTemplate
        {
            internal object[] parentValues;

            internal GridEditorView root;
            public FontFamilyItemTemplate() { }
            internal object LoadDataTemplate()
            {
                var container = new ContentView
                {
                    Padding = new Thickness(10d)
                };

                var tapGesture = new TapGestureRecognizer();
                // Tapping an item runs the CloseCommand of the element named FontFamiliesPopup
                // inside root.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("CloseCommand", source: root?.FindByName<object>("FontFamiliesPopup")));
                container.GestureRecognizers.Add(tapGesture);

                var fontLabel = new Label();
                // The "." path binds to the item itself, which feeds both FontFamily here and Text
                // below, so each entry is drawn in the font it names.
                fontLabel.SetBinding(Label.FontFamilyProperty, ".");
                fontLabel.LineBreakMode = LineBreakMode.TailTruncation;
                fontLabel.Style = (Style)FindStaticResource(parentValues, "TextStyleLight");
                fontLabel.SetBinding(Label.TextProperty, ".");

                container.Content = fontLabel;
                return container;
            }
        }
    }
}
