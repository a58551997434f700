/*
 * Shows a title, a description and a progress bar, each driven by one bindable property. Each
 * change callback copies the new value straight into its named child: TitleLabel, DescriptionLabel
 * or ProgressBarView. A value reaches a child only when the property actually changes, so the
 * defaults (empty text, null style, 0 progress) are never pushed into the children. All the
 * properties default to two-way binding.
 */
using System;
using Xamarin.CommunityToolkit.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls;

public partial class ProgressView : ContentView
{
    #region Properties

            /// <summary>
            /// Setting the title updates TitleLabel.Text at once through the change callback.
            /// </summary>
            public string Title
        {
            get => (string) GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string),
            typeof(ProgressView), string.Empty, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => { ((ProgressView) bindable).TitleLabel.Text = (string)newValue; });

        public Style TitleStyle
        {
            get => (Style) GetValue(TitleStyleProperty);
            set => SetValue(TitleStyleProperty, value);
        }
        /// <summary>
        /// Setting this to null after a style was applied clears the label's style.
        /// </summary>
        public static readonly BindableProperty TitleStyleProperty = BindableProperty.Create(nameof(TitleStyle), typeof(Style),
            typeof(ProgressView), null, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => { ((ProgressView) bindable).TitleLabel.Style = (Style)newValue; });

        public string Description
        {
            get => (string) GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }
        /// <summary>
        /// Works like Title, but feeds DescriptionLabel.
        /// </summary>
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(nameof(Description), typeof(string),
            typeof(ProgressView), string.Empty, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => { ((ProgressView) bindable).DescriptionLabel.Text = (string)newValue; });

        public Style DescriptionStyle
        {
            get => (Style) GetValue(DescriptionStyleProperty);
            set => SetValue(DescriptionStyleProperty, value);
        }
        public static readonly BindableProperty DescriptionStyleProperty = BindableProperty.Create(nameof(DescriptionStyle), typeof(Style),
            typeof(ProgressView), null, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => { ((ProgressView) bindable).DescriptionLabel.Style = (Style)newValue; });

        public double ProgressValue
        {
            get => (double) GetValue(ProgressValueProperty);
            set => SetValue(ProgressValueProperty, value);
        }
        /// <summary>
        /// Progress is a fraction of the bar: 0.25 fills a quarter of it and 1 fills all of it.
        /// </summary>
        public static readonly BindableProperty ProgressValueProperty = BindableProperty.Create(nameof(ProgressValue), typeof(double),
            typeof(ProgressView), 0d, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => { ((ProgressView) bindable).ProgressBarView.Progress = (double)newValue; });
    #endregion

    public ProgressView()
    {
        InitializeComponent();
    }
}
