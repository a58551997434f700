/*
 * Shows a plugin work item as a coloured image tile, with the item's name placed beside it when
 * expanded. Setting Source to an ExecutionPlugin, or FirstConfiguration to a Configuration, leads
 * to ManageAppearance(Configuration). That method parses the configuration's JSON Value as
 * ConfigBase and takes the image path, colour and name from PluginWorkItemData. The frame is built
 * once in the constructor and the image once on the first configuration, and later calls reuse
 * both. IsExpanded has no change handler, so it only shapes the layout if it is already set when a
 * configuration arrives.
 */
using System;
using System.Linq;
using Matrix.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.Core;
using Xamarin.Forms;

namespace Matrix.View.Controls;

public partial class PluginWorkitemViewer
{
    #region Properties

    /// <summary>
    /// Backing field for TitleLabel; the setter raises OnPropertyChanged only when a different
    /// Label instance is assigned, and the same check applies to WorkitemImage and ImageFrame
    /// below.
    /// </summary>
    private Label _titleLabel;
    private Label TitleLabel
    {
        get => _titleLabel;
        set
        {
            if (_titleLabel == value)
                return;
            
            _titleLabel = value;
            OnPropertyChanged(nameof(TitleLabel));
        }
    }

    private Image _workitemImage;
    private Image WorkitemImage
    {
        get => _workitemImage;
        set
        {
            if (_workitemImage == value)
                return;
            
            _workitemImage = value;
            OnPropertyChanged(nameof(WorkitemImage));        
        }
    }
    
    private Frame _imageFrame;
    private Frame ImageFrame
    {
        get => _imageFrame;
        set
        {
            if (_imageFrame == value)
                return;
            
            _imageFrame = value;
            OnPropertyChanged(nameof(ImageFrame));
        }
    }
    
    public Command TappedCommand
    {
        get => (Command) GetValue(TappedCommandProperty);
        set => SetValue(TappedCommandProperty, value);
    }
    /// <summary>
    /// The change handlers here are empty, so the command and its parameter are only read when Tap
    /// runs.
    /// </summary>
    public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create(nameof(TappedCommand), typeof(Command),
        typeof(PluginWorkitemViewer), propertyChanged: (_, _, _) => { });

    public object TappedCommandParameter
    {
        get => GetValue(TappedCommandParameterProperty);
        set => SetValue(TappedCommandParameterProperty, value);
    }
    
    public static readonly BindableProperty TappedCommandParameterProperty = BindableProperty.Create(nameof(TappedCommandParameter), typeof(object),
        typeof(PluginWorkitemViewer), propertyChanged: (_, _, _) => { });

    public bool IsExpanded
    {
        get => (bool) GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }
    public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool),
        typeof(PluginWorkitemViewer), false, propertyChanged: (_, _, _) => { });

    public object Source
    {
        get => GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }
    public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(object),
        typeof(PluginWorkitemViewer), propertyChanged: (bindable, _, newValue) =>
        {
            // Only ExecutionPlugin values change the appearance; null or any other type leaves the
            // control as it is.
            if (newValue is ExecutionPlugin exPlugin) 
                ((PluginWorkitemViewer) bindable).ManageAppearance(exPlugin);
             
        });

    public object FirstConfiguration
    {
        get => GetValue(FirstConfigurationProperty);
        set => SetValue(FirstConfigurationProperty, value);
    }
    public static readonly BindableProperty FirstConfigurationProperty = BindableProperty.Create(nameof(FirstConfiguration), typeof(object),
        typeof(PluginWorkitemViewer), propertyChanged: (bindable, _, newValue) =>
        {
            // A non-null value that is not a Configuration becomes null through the as-cast and is
            // then dropped by the guard in ManageAppearance.
            if(newValue != null)
                ((PluginWorkitemViewer) bindable).ManageAppearance(newValue as Configuration);
        });
    #endregion


    public PluginWorkitemViewer()
    {
        InitializeComponent();
        
        // ImageFrame has not been set yet at this point, so this builds the single frame that
        // every later ManageAppearance call fills and places.
        ImageFrame ??= new Frame
        {
            Padding = 15,
            CornerRadius = 7,
            WidthRequest = 50,
            HeightRequest = 30
        };
    }

    private void ManageAppearance(Configuration configuration)
    {
        if(configuration == null)
            return;
        
        // Configuration.Value holds JSON, and a JSON text of "null" yields null here, which stops
        // the method.
        var config = JsonConvert.DeserializeObject<ConfigBase>(configuration.Value);
        
        if(config == null)
            return;
        
        // Created only on the first call, so a later configuration keeps the first image path even
        // if its own path differs.
        WorkitemImage ??= new EmbeddedImage
        {
            EmbeddedImageSource = config.PluginWorkItemData?.ImagePath,
            HorizontalOptions = LayoutOptions.Fill, 
            VerticalOptions = LayoutOptions.Fill
        };
        
        ImageFrame.Content = WorkitemImage;

        if (config.PluginWorkItemData != null)
        {
            // A value containing "#", such as "#FF8800", is read as hex; anything else, such as
            // "Red", goes through the named-colour converter.
            ImageFrame.BackgroundColor = config.PluginWorkItemData.ItemColor.Contains("#")
                ? Color.FromHex(config.PluginWorkItemData.ItemColor) : GetColorFromString(config.PluginWorkItemData.ItemColor);
            
            ImageFrame.HorizontalOptions = LayoutOptions.FillAndExpand; 
            ImageFrame.VerticalOptions = LayoutOptions.FillAndExpand;

            // A new label is built whenever work item data is present, replacing any earlier one.
            TitleLabel = new Label
            {
                Text = config.PluginWorkItemData.Name 
            };
        }
        
        // Collapsed layout: only the frame, in column 0, row 0.
        if (!IsExpanded)
        {
            Children.Add(ImageFrame, 0, 0);
            return;
        }
            
        // Each expanded call adds one row and one column definition so the title has a column 1
        // beside the frame.
        RowDefinitions.Add(new RowDefinition());
        ColumnDefinitions.Add(new ColumnDefinition());
        
        Children.Add(ImageFrame, 0, 0);
        // The title is placed only if some configuration carried work item data.
        if (TitleLabel != null)
            Children.Add(TitleLabel, 1, 0);
    }

    private void ManageAppearance(ExecutionPlugin exPlugin)
    {
        // A plugin without configurations leaves the control untouched; otherwise only the first
        // configuration is used.
        if (!exPlugin.Configurations.Any())
            return;
        
        ManageAppearance(exPlugin.Configurations[0]);
    }
    
    private void Tap()
    {
        this.TappedCommand?.Execute(this.TappedCommandParameter);
    }
    
    /// <summary>
    /// Uses Xamarin's ColorTypeConverter with the invariant culture, so colour names are parsed the
    /// same way in every locale.
    /// </summary>
    public Color GetColorFromString(string colorName)
    {
        return (Color)new ColorTypeConverter().ConvertFromInvariantString(colorName);
    }
}
