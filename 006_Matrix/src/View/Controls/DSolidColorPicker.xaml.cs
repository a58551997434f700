/*
 * Shows a fixed palette of named colors in a Syncfusion SfListView and reports which one the user
 * picks. The constructor builds the palette, sizes the list from its item size and span count, and
 * subscribes to the list's selection and size events. A selection writes SelectedColor, which
 * raises SelectedColorChanged through the bindable property callback. It then writes
 * SelectedColorName and calls the SelectionChanged delegate and SelectionChangedCommand, in that
 * order. Size changes recompute the grid column count when EnableAutoGridLayout is on, while the
 * tap handlers and Refresh reset, re-raise or clear the selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Matrix.Shared.Utility.Events;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DSolidColorPicker : StackLayout
    {


        /// <summary>
        /// Raised only from the SelectedColorProperty change callback, so it fires for any change
        /// of SelectedColor, whether it comes from a list pick, a tap handler or an outside set or
        /// binding. It carries the old and new colors and does not fire when the same color is
        /// assigned again.
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs<Color>> SelectedColorChanged;

        /// <summary>
        /// Handed to the list as ItemsSource once, in the constructor. This is a plain property, so
        /// assigning a new collection afterwards does not reach the list, while adding to or
        /// removing from the existing collection does, through ObservableCollection notifications.
        /// </summary>
        public ObservableCollection<ColorItem> ColorItems { get; set; }

        /// <summary>
        /// Wraps Refresh so a binding or XAML can clear the list's selection without calling the
        /// method directly.
        /// </summary>
        public Command RefreshCommand { get; }

        /// <summary>
        /// Setting this to a value different from the current one pushes it straight onto
        /// SFColorList.Orientation through the property callback.
        /// </summary>
        public Orientation ListOrientation
        {
            get => (Orientation)GetValue(ListOrientationProperty);
            set => SetValue(ListOrientationProperty, value);
        }

        /// <summary>
        /// Read only inside ResizeElements, so turning it on has no effect until the list's size
        /// changes next.
        /// </summary>
        public bool EnableAutoGridLayout
        {
            get => (bool)GetValue(EnableAutoGridLayoutProperty);
            set => SetValue(EnableAutoGridLayoutProperty, value);
        }

        public int SpanCount
        {
            get => (int)GetValue(SpanCountProperty);
            set => SetValue(SpanCountProperty, value);
        }

        /// <summary>
        /// Defaults to Color.Transparent. Every write that changes the value raises
        /// SelectedColorChanged before the setter returns.
        /// </summary>
        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        /// <summary>
        /// A plain property with no change notification. Only the list selection handler updates
        /// it, so setting SelectedColor from outside or through the tap handlers leaves the
        /// previous name in place.
        /// </summary>
        public string SelectedColorName { get; set; }

        /// <summary>
        /// Stored as a bindable property so a page can bind a handler. It is invoked with the
        /// list's own ItemSelectionChangedEventArgs, which is why SelectionDelegate copies that
        /// event's signature.
        /// </summary>
        public SelectionDelegate SelectionChanged
        {
            get { return (SelectionDelegate)GetValue(SelectionChangedProperty); }
            set { SetValue(SelectionChangedProperty, value); }
        }

        /// <summary>
        /// Run after the SelectionChanged delegate with SelectionChangedCommandParameter as its
        /// argument. Execute is called directly, without checking CanExecute first.
        /// </summary>
        public Command SelectionChangedCommand
        {
            get { return (Command)GetValue(SelectionChangedCommandProperty); }
            set { SetValue(SelectionChangedCommandProperty, value); }
        }

        public object SelectionChangedCommandParameter
        {
            get { return GetValue(SelectionChangedCommandParameterProperty); }
            set { SetValue(SelectionChangedCommandParameterProperty, value); }
        }

        public bool IsTransparent
        {
            get { return (bool)GetValue(IsTransparentProperty); }
            set { SetValue(IsTransparentProperty, value); }
        }

        public double ParentWidth
        {
            get { return (double)GetValue(ParentWidthProperty); }
            set { SetValue(ParentWidthProperty, value); }
        }

        /// <summary>
        /// Xamarin only runs the change callback when the value actually changes, so leaving the
        /// default Vertical never writes to the list. The list keeps whatever orientation it was
        /// given elsewhere until this is set to a different value.
        /// </summary>
        public static readonly BindableProperty ListOrientationProperty =
            BindableProperty.Create(nameof(ListOrientation), typeof(Orientation), typeof(DSolidColorPicker), Syncfusion.ListView.XForms.Orientation.Vertical, BindingMode.OneWay, null,
                (bindable, value, newValue) =>
                {
                    ((DSolidColorPicker)bindable).SFColorList.Orientation = (Orientation)newValue;
                });

        public static readonly BindableProperty EnableAutoGridLayoutProperty =
            BindableProperty.Create(nameof(EnableAutoGridLayout), typeof(bool), typeof(ImagePrompter), default(bool), BindingMode.TwoWay, null,
                (bindable, oldValue, newValue) =>
                {

                });

        public static readonly BindableProperty SpanCountProperty =
            BindableProperty.Create(nameof(SpanCount), typeof(int), typeof(ImagePrompter), 4, BindingMode.TwoWay, null,
                (bindable, oldValue, newValue) =>
                {

                });

        /// <summary>
        /// The callback raises SelectedColorChanged. Since Xamarin skips the callback when the new
        /// value equals the old one, assigning the color already selected raises nothing, and
        /// TapGestureRecognizer_Tapped works around this.
        /// </summary>
        public static readonly BindableProperty SelectedColorProperty =
           BindableProperty.Create(nameof(SelectedColor), typeof(Color), typeof(DSolidColorPicker), Color.Transparent, BindingMode.OneWay, null,
               (bindable, value, newValue) =>
               {
                   // The callback is static, so the instance whose property changed is recovered
                   // from bindable in order to reach its event.
                   var solidColorPicker = (DSolidColorPicker)bindable;
                   // Both values arrive as object and are unboxed to Color. Subscribers therefore
                   // see the change already applied, because the callback runs after the stored
                   // value is replaced.
                   solidColorPicker.SelectedColorChanged?.Invoke(solidColorPicker, new PropertyValueChangedEventArgs<Color>((Color)value, (Color)newValue));
               });

        public static readonly BindableProperty SelectionChangedProperty =
                BindableProperty.Create(nameof(SelectionChanged), typeof(SelectionDelegate), typeof(DSolidColorPicker), default(SelectionDelegate), BindingMode.OneWay, null,
                (bindable, value, newValue) =>
                {

                });

        public static readonly BindableProperty SelectionChangedCommandProperty =
                BindableProperty.Create(nameof(SelectionChangedCommand), typeof(Command), typeof(DSolidColorPicker), default(Command), BindingMode.OneWay, null,
                (bindable, value, newValue) =>
                {

                });

        public static readonly BindableProperty SelectionChangedCommandParameterProperty =
                BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(DSolidColorPicker), default(object), BindingMode.OneWay, null,
                (bindable, value, newValue) =>
                {

                });

        public static readonly BindableProperty IsTransparentProperty =
                BindableProperty.Create(nameof(IsTransparent), typeof(bool), typeof(DSolidColorPicker), default(bool), BindingMode.OneWay, null,
                (bindable, value, newValue) =>
                {

                });

        public static readonly BindableProperty ParentWidthProperty =
                BindableProperty.Create(nameof(ParentWidth), typeof(double), typeof(DSolidColorPicker), default(double), BindingMode.OneWay, null,
                (bindable, value, newValue) =>
                {

                });

        /// <summary>
        /// The order matters: InitializeComponent must run first because every later step reads
        /// SFColorList or SfColorListLayout. The size requests must be computed after the palette
        /// exists because they depend on its count.
        /// </summary>
        public DSolidColorPicker()
        {
            // Creates the XAML-declared SFColorList and SfColorListLayout fields; before this call
            // they are null.
            InitializeComponent();
            RefreshCommand = new Command(Refresh);
            // Collection order is display order in the list. Each hex string has six digits, which
            // Color.FromHex reads as an opaque RGB color. The last entry uses Color.Transparent,
            // the same as SelectedColor's default, so picking it first after construction changes
            // nothing and raises no SelectedColorChanged.
            ColorItems = new ObservableCollection<ColorItem>()
            {
                //Red colors             
                new ColorItem {
                    ItemColorName ="Brick",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("b8312f"),
                },
                new ColorItem {
                    ItemColorName ="Brick2",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("d14841"),
                },
                new ColorItem {
                    ItemColorName ="PastelRed",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("E14938"),

                },
                new ColorItem {
                    ItemColorName ="PastelCoral",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("EB6B56"),
                },
                // Orange colors
                new ColorItem {
                    ItemColorName ="Orange",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("F37934"),
                },
                new ColorItem {
                    ItemColorName ="LightOrange",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("FBA026"),
                },
                //Yellow colors
                new ColorItem {
                    ItemColorName ="Yellow",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("FAC51C"),
                },
                new ColorItem {
                    ItemColorName ="LightYellow",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("F7DA64"),
                },
                // Green colors
                new ColorItem {
                    ItemColorName ="Mint",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("61BD6D"),
                },
                new ColorItem {
                    ItemColorName ="Green",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("41A85F"),
                },
                new ColorItem {
                    ItemColorName ="Turquoise",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("00A885"),
                },
                new ColorItem {
                    ItemColorName ="LightTurquoise",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("1ABC9C"),
                },
                //Pink colors
                new ColorItem {
                    ItemColorName ="Pink",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("E8A7A6"),
                },
                new ColorItem {
                    ItemColorName ="LighPink",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("EDB6B3"),
                },
                new ColorItem {
                    ItemColorName ="LightPink2",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("F3B6AF"),
                },
                new ColorItem {
                    ItemColorName ="LightPink3",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("F7C4BB"),
                },
                new ColorItem {
                    ItemColorName ="Salmon",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("FAC9AE"),
                },
                new ColorItem {
                    ItemColorName ="Beige",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("FDD9A8"),
                },
                new ColorItem {
                    ItemColorName ="Cream",
                    ItemColorValue = Xamarin.Forms.Color.FromHex("FDE8A4"),
                },
                new ColorItem
                {
                    ItemColorName = "LightCream",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("FCF0C1"),
                },
                // Green
                new ColorItem
                {
                    ItemColorName = "LightMint",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("C0E5C5"),
                },
                new ColorItem
                {
                    ItemColorName = "LightMint2",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("AFE0BD"),
                },
                new ColorItem
                {
                    ItemColorName = "Acqua",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("76FFE3"),
                },
                new ColorItem
                {
                    ItemColorName = "LightAcqua",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("97F1DF"),
                },

                // Pinkkiesimerkit
                new ColorItem
                {
                    ItemColorName = "AlphaPink",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("F8E5E4"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaLightPink2",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("F9E9E8"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaPink2",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("FBE9E7"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaPink3",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("FDEDEB"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaSalmon",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("FEEFE7"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaBeige",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("FFF4E5"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaCream",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("FEF8E4"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaLightCream",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("FEFBEC"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaLightMint",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("ECF7ED"),
                },
                // Vihreiden sävyt
                new ColorItem
                {
                    ItemColorName = "AlphaLightMint2",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("E7F6EB"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaAqua",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("D6FFF6"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphacLightAqua",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("E0FBF5"),
                },

                new ColorItem
                {
                    ItemColorName = "Azure",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("54ACD2"),
                },
                new ColorItem
                {
                    ItemColorName = "DarkAzure",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("3D8EB9"),
                },
                new ColorItem
                {
                    ItemColorName = "Cobalt",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("2C82C9"),
                },
                new ColorItem
                {
                    ItemColorName = "Cobalt2",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("2969B0"),
                },
                new ColorItem
                {
                    ItemColorName = "Purple",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("9365B8"),
                },
                new ColorItem
                {
                    ItemColorName = "DarkPurple",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("553982"),
                },
                new ColorItem
                {
                    ItemColorName = "Violet",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("28324E"),
                },
                new ColorItem
                {
                    ItemColorName ="Navy",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("475577"),
                },
                new ColorItem
                {
                    ItemColorName ="DarkGrey",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("75706B"),
                },
                new ColorItem
                {
                    ItemColorName ="Smoke",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("A38F84"),
                },
                new ColorItem
                {
                    ItemColorName ="LightGrey",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("D1D5D8"),
                },

                new ColorItem
                {
                    ItemColorName ="Black",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("000000"),
                },
                new ColorItem
                {
                    ItemColorName = "LightAzure",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("BBDEED"),
                },
                new ColorItem
                {
                    ItemColorName = "LightAzure2",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("B0D2E5"),
                },
                new ColorItem
                {
                    ItemColorName = "LightCobalt",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("A8CDEC"),
                },
                new ColorItem
                {
                    ItemColorName = "LightCobalt2",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("A0C3E9"),
                },
                new ColorItem
                {
                    ItemColorName = "LightPurple",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("D4C1E3"),
                },
                new ColorItem
                {
                    ItemColorName = "LightPurple2",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("B9A5D8"),
                },
                new ColorItem
                {
                    ItemColorName = "LightViolet",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("97A5CA"),
                },
                new ColorItem
                {
                    ItemColorName ="LightNavi",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("AFB8CF"),
                },
                new ColorItem
                {
                    ItemColorName ="LightGray",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("C8C6C3"),
                },
                new ColorItem
                {
                    ItemColorName ="LightSmoke",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("DAD2CE"),
                },
                new ColorItem
                {
                    ItemColorName ="LightGray2",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("EDEEEF"),
                },
                new ColorItem
                {
                    ItemColorName ="LightGray3",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("D3D3D3"),
                },
                new ColorItem
                {
                    ItemColorName ="AlphaCobalt",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("E7F2F7"),
                },
                new ColorItem
                {
                    ItemColorName ="AlphaCobalt2",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("E5F0F9"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaPurple",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("E2EDF8"),
                },
                 new ColorItem
                {
                    ItemColorName = "AlphaPurple2",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("F2EDF6"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaViolet",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("EAE4F3"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaNavi",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("E0E4EF"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaGray",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("E7EAF1"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaSmoke",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("EFEEED"),
                },
                new ColorItem
                {
                    ItemColorName = "AlphaGray2",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("F4F2F0"),
                },
                new ColorItem
                {
                    ItemColorName ="AlphaGray3",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("F9FAFA"),
                },
                new ColorItem
                {
                    ItemColorName ="White",
                    ItemColorValue= Xamarin.Forms.Color.FromHex("FFFFFF"),
                },
                new ColorItem
                {
                    ItemColorName ="Transparent",
                    ItemColorValue= Xamarin.Forms.Color.Transparent,
                }
            };

            // Rows times item size, computed in floating point because ItemSize is a double. For
            // example, 8 items of size 50 in a span of 4 give (8 * 50) / 4 = 100, two rows of 50.
            double HeightValue = (ColorItems.Count * SFColorList.ItemSize) / SfColorListLayout.SpanCount;
            // The width of one full row: with item size 50 and span 4, 50 * 4 = 200. Both values
            // are taken from the list and layout as InitializeComponent left them.
            double WidthValue = SFColorList.ItemSize * SfColorListLayout.SpanCount;

            // Binding the source after the collection is complete means the list receives all
            // items in a single assignment.
            SFColorList.ItemsSource = ColorItems;

            // These requests are fixed at construction. ResizeElements later changes only the span
            // count and does not recompute them.
            SFColorList.HeightRequest = HeightValue;
            SFColorList.WidthRequest = WidthValue;

            // Subscribed in the constructor and never removed, so the handler lives as long as the
            // list does.
            SFColorList.SelectionChanged += SFColorList_SelectionChanged;
            // The handler reads the picker's own Width even though the event comes from the list's
            // size change.
            SFColorList.SizeChanged += ResizeElements;

        }

        /// <summary>
        /// Turns a list pick into the control's outputs. The steps run in a fixed order: color,
        /// name, delegate, command.
        /// </summary>
        private void SFColorList_SelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {

            // Assigning the color raises SelectedColorChanged immediately, before the next line
            // runs. Listeners of that event therefore still see the previous SelectedColorName.
            // First throws InvalidOperationException if AddedItems is empty, so this relies on
            // each event carrying at least one added item.
            SelectedColor = ((ColorItem)e.AddedItems.First()).ItemColorValue;
            // Only the first added item is used. If several items were added in one event, the
            // rest are ignored for both color and name.
            SelectedColorName = ((ColorItem)e.AddedItems.First()).ItemColorName;
            // Forwards the list's original event args, so handlers can inspect AddedItems and
            // RemovedItems themselves.
            SelectionChanged?.Invoke(this, e);
            // Runs last, so a command sees SelectedColor and SelectedColorName already updated.
            SelectionChangedCommand?.Execute(SelectionChangedCommandParameter);

        }

        /// <summary>
        /// Fits as many whole columns as the picker's width allows, and only when
        /// EnableAutoGridLayout is true.
        /// </summary>
        private void ResizeElements(object sender, EventArgs e)
        {
            if (EnableAutoGridLayout)
            {
                // For example, width 330 with item size 40 gives 8.25 columns.
                double NumberOfColumns = Width / SFColorList.ItemSize;
                // The cast truncates toward zero, so 8.25 becomes 8 and the partial column is
                // dropped rather than rounded.
                int NumberOfColumnsToInt = (int)NumberOfColumns;
                SfColorListLayout.SpanCount = NumberOfColumnsToInt;
            }
        }

        /// <summary>
        /// Clears the chosen color to the default without touching the list selection,
        /// SelectedColorName, the SelectionChanged delegate or the command.
        /// </summary>
        void ReactiveLayout_Tapped(object sender, EventArgs e)
        {
            // Raises SelectedColorChanged only if the color was not already Transparent.
            SelectedColor = Color.Transparent;
        }

        /// <summary>
        /// Re-announces the current color so subscribers to SelectedColorChanged hear it again even
        /// though nothing changed.
        /// </summary>
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The current color is saved first because the next line overwrites it.
            Color Selection = SelectedColor;
            // The detour through opaque white makes the following assignment a real change,
            // forcing the property callback to run twice: once with old value X and new value
            // white, then again from white back to X. If the current color is already opaque
            // white, neither assignment changes anything and no event fires.
            SelectedColor = Color.FromHex("#FFFFFFFF");
            // Restores the saved color, so the net state is unchanged apart from the two events
            // raised.
            SelectedColor = Selection;
        }

        /// <summary>
        /// Only clears the list's highlighted item. SelectedColor and SelectedColorName keep their
        /// last values.
        /// </summary>
        public void Refresh()
        {
            // Clearing the selected item lets the same color be picked again and raise a fresh
            // selection event.
            SFColorList.SelectedItem = null;
        }

        /// <summary>
        /// Mirrors the Syncfusion selection event signature so SFColorList_SelectionChanged can
        /// pass its own sender and args through unchanged.
        /// </summary>
        public delegate void SelectionDelegate(object sender, ItemSelectionChangedEventArgs e);

    }
}
