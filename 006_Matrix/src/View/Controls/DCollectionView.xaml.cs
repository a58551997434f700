/*
 * Extends CollectionView with bindable properties for a selected-item template, an item view and a
 * selected-item view, plus its own SelectionMode property; the change callbacks of all four are
 * empty. The constructor turns off the inherited selection and subscribes to the control's own
 * events. The property-change handler switches grouping on once a group header template is
 * assigned.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Exception = System.Exception;
using FFImageLoading;
using Syncfusion.Licensing;
using Newtonsoft.Json;
using Plugin.FilePicker;
using PCLStorage;
using DateTime = System.DateTime;
using SkiaSharp;


namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DCollectionView : CollectionView
    {
        public DataTemplate SelectedItemTemplate { get => (DataTemplate)GetValue(SelectedItemTemplateProperty); set => SetValue(SelectedItemTemplateProperty, value); }

        public Xamarin.Forms.View ItemView { get => (Xamarin.Forms.View)GetValue(ItemViewProperty); set => SetValue(ItemViewProperty, value); }
        public Xamarin.Forms.View SelectedItemView { get => (Xamarin.Forms.View)GetValue(SelectedItemViewProperty); set => SetValue(SelectedItemViewProperty, value); }

        public static readonly BindableProperty SelectedItemTemplateProperty = BindableProperty.Create(nameof(SelectedItemTemplate), typeof(DataTemplate), typeof(DCollectionView), null, defaultBindingMode: BindingMode.OneWay, 
            propertyChanged: (bindable, oldValue, newValue) =>
            {
            });

        public static readonly BindableProperty ItemViewProperty = BindableProperty.Create(nameof(ItemView), typeof(Xamarin.Forms.View), typeof(DCollectionView), null, defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {

            });

        public static readonly BindableProperty SelectedItemViewProperty = BindableProperty.Create(nameof(SelectedItemView), typeof(Xamarin.Forms.View), typeof(DCollectionView), null, defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {

            });

        /// <summary>
        /// Declared without override, so it hides the inherited SelectionMode. Code typed as
        /// DCollectionView reads and writes SelectionModeProperty here, while code typed as
        /// CollectionView still reaches the base property that the constructor sets to None.
        /// </summary>
        public SelectionMode SelectionMode
        {
            get => (SelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public static readonly BindableProperty SelectionModeProperty
         = BindableProperty.Create("SelectionMode", typeof(SelectionMode), typeof(DCollectionView), null, defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {

            });


        public DCollectionView()
        {
            InitializeComponent();
            // The handler is attached after InitializeComponent, so values set while this
            // control's own XAML loads do not pass through it.
            PropertyChanged += DCollectionView_PropertyChanged;
            SelectionChanged += DCollectionView_SelectionChanged;
            ChildAdded += DCollectionView_ChildAdded;
            // Built-in selection is off on every instance; assigning SelectionMode through this
            // type afterwards goes to the separate property above and does not turn it back on.
            base.SelectionMode = Xamarin.Forms.SelectionMode.None;
        }

        private void DCollectionView_ChildAdded(object sender, ElementEventArgs e)
        {
            var element = e.Element;
        }

        void DCollectionView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only GroupHeaderTemplate changes are acted on. Assigning a header template while
            // grouping is off is enough to group the items; setting the template back to null
            // leaves IsGrouped true.
            if (e.PropertyName == "GroupHeaderTemplate")
            {
                if (GroupHeaderTemplate != null && !IsGrouped)
                {
                    IsGrouped = true;
                }
            }
        }



        void DCollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var currentSelection = e.CurrentSelection;
        }
    }
}
