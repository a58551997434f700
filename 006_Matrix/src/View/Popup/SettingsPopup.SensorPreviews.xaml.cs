/*
 * Builds the data template that shows five sensor buttons in a plus-shaped 3×3 grid, with Up on
 * top, Left, Select and Right across the middle, and Down at the bottom. The grid takes its
 * binding context from the element named UserSettingsPage. Each preview then narrows that context
 * to one property under CurrentUserSettings and draws it with the shared SensorPreviewTemplate
 * control template.
 */
using Matrix.Helpers;
using Matrix.Services;
using Matrix.Shared.Interfaces;
using Matrix.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Newtonsoft.Json;
using Application = Xamarin.Forms.Application;
using Xamarin.CommunityToolkit.Extensions;
using SkiaSharp.Views.Forms;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Essentials;
using Button = Syncfusion.XForms.Buttons.SfButton;
using Matrix.View.Plugins.Speak;
using Matrix.Shared.Services;
using Matrix.Shared.Extensions;
using Autofac.Core;
using NAudio.Wave;
using System.Security.Cryptography;
using Autofac.Core.Lifetime;
using Matrix.Shared.ViewModels;
using Matrix.Resources;
using System.Threading.Tasks.Sources;
using Point = Xamarin.Forms.Point;
using NAudio.Codecs;
using System.Data.SqlTypes;
using FFImageLoading;
using String = System.String;

namespace Matrix.View.Popup
{
    /// <summary>
    /// Interaction logic for SettingsPopup.xaml.
    /// </summary>
    public partial class SettingsPopup : PopupPage, IView
    {
        /// <summary>
        /// Every time the template is used, the factory lambda builds a new grid with new previews,
        /// so template instances share no views.
        /// </summary>
        private DataTemplate CreateSensorButtonsTemplate()
        {
            return new DataTemplate(() =>
            {
                var sensorGrid = new Grid
                {
                    ColumnSpacing = 30,
                    RowSpacing = 16,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                sensorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                sensorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                sensorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                sensorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                sensorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                sensorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // This replaces the item context the template would get, so the setting paths
                // below resolve against the named element's context instead.
                sensorGrid.SetBinding(BindingContextProperty, new Binding("BindingContext", source: FindByName("UserSettingsPage")));

                // Arguments are (row, column), so the four corner cells stay empty.
                sensorGrid.Children.Add(CreateSensorPreview("SensorUpButton", "CurrentUserSettings.SensorUpButton", 0, 1));
                sensorGrid.Children.Add(CreateSensorPreview("SensorLeftButton", "CurrentUserSettings.SensorLeftButton", 1, 0));
                sensorGrid.Children.Add(CreateSensorPreview("SensorSelectButton", "CurrentUserSettings.SensorSelectButton", 1, 1));
                sensorGrid.Children.Add(CreateSensorPreview("SensorRightButton", "CurrentUserSettings.SensorRightButton", 1, 2));
                sensorGrid.Children.Add(CreateSensorPreview("SensorDownButton", "CurrentUserSettings.SensorDownButton", 2, 1));

                return sensorGrid;
            });
        }

        /// <summary>
        /// StyleId carries the button name, and the row and column become attached Grid properties.
        /// </summary>
        private ContentView CreateSensorPreview(string name, string settingPath, int row, int column)
        {
            var preview = new ContentView { StyleId = name };
            Grid.SetRow(preview, row);
            Grid.SetColumn(preview, column);
            // The path is resolved relative to the parent grid's binding context, which was set
            // above.
            preview.SetBinding(BindingContextProperty, settingPath);
            preview.ControlTemplate = GetSensorPreviewTemplate();
            return preview;
        }

        private ControlTemplate GetSensorPreviewTemplate()
        {
            // A template in the page's own resources takes precedence over the application-wide
            // one. If the page resource is not a ControlTemplate, the cast returns null with no
            // fallback.
            if (Resources != null && Resources.TryGetValue("SensorPreviewTemplate", out var template))
            {
                return template as ControlTemplate;
            }

            // A null current application yields null here.
            return Application.Current?.Resources["SensorPreviewTemplate"] as ControlTemplate;
        }
    }
}
