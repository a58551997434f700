/*
 * Provides a horizontal picker of seven shapes on a Syncfusion list view and exposes the chosen
 * shape through bindable properties. The constructor fills ShapeItems, sizes the control to whole
 * rows of SfShapeListLayout.SpanCount, and subscribes to SelectionChanged. Each selection is
 * turned into a Shape by its index in ShapeItems. It also copies the item's name and image into
 * read-only bindables and updates IsRectangleSelected. SelectedShapeChanged is raised from the
 * SelectedShape property callback, and Refresh clears the selection.
 */
using static Matrix.Shared.Models.Style;
using Matrix.Shared.Utility.Events;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShapesList : Syncfusion.ListView.XForms.SfListView
    {
        /// <summary>
        /// Two-way and defaulting to Rectangle; the callback forwards the old and new values as
        /// SelectedShapeChanged, which Xamarin.Forms calls only when the stored value actually
        /// changes.
        /// </summary>
        public static readonly BindableProperty SelectedShapeProperty = BindableProperty.Create(
            nameof(SelectedShape), typeof(Shape), 
            typeof(ShapesList), Shape.Rectangle, BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                var shapesList = (ShapesList)bindable;
                var args = new PropertyValueChangedEventArgs<Shape>((Shape)value, (Shape)newValue);
                shapesList.SelectedShapeChanged?.Invoke(shapesList, args);
            });

        public event EventHandler<PropertyValueChangedEventArgs<Shape>> SelectedShapeChanged;
        public Shape SelectedShape
        {
            get { return (Shape)GetValue(SelectedShapeProperty); }
            set { SetValue(SelectedShapeProperty, value); }
        }

        /// <summary>
        /// The callbacks on this and the following bindables do nothing, so setting them only
        /// updates bound targets.
        /// </summary>
        public static readonly BindableProperty SelectedShapeImageProperty = BindableProperty.Create(
            nameof(SelectedShapeImage), typeof(string), typeof(ShapesList), "Images\\SFShapesMiniN.png", BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
            });

        /// <summary>
        /// The private setter means only the selection handler changes it, so bindings can read it
        /// but not set it.
        /// </summary>
        public string SelectedShapeImage
        {
            get { return (string)GetValue(SelectedShapeImageProperty); }
            private set { SetValue(SelectedShapeImageProperty, value); }
        }

        public static readonly BindableProperty SelectedShapeNameProperty = BindableProperty.Create(
            nameof(SelectedShapeName), typeof(string), typeof(ShapesList), string.Empty, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
            {
            });

        public string SelectedShapeName
        {
            get { return (string)GetValue(SelectedShapeNameProperty); }
            private set { SetValue(SelectedShapeNameProperty, value); }
        }
        
        public static readonly BindableProperty IsRectangleSelectedProperty = BindableProperty.Create(nameof(IsRectangleSelected),
            typeof(bool), typeof(ShapesList), default(bool), BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
            {
            });

        /// <summary>
        /// Kept in step with SelectedShape by the selection handler, not by SelectedShape's own
        /// callback, so setting SelectedShape from outside leaves it as it was.
        /// </summary>
        public bool IsRectangleSelected
        {
            get { return (bool)GetValue(IsRectangleSelectedProperty); }
            private set { SetValue(IsRectangleSelectedProperty, value); }
        }
        
        /// <summary>
        /// Read once in the constructor for WidthRequest; later changes don't resize the control
        /// because the callback is empty.
        /// </summary>
        public static readonly BindableProperty ParentWidthProperty = BindableProperty.Create(nameof(ParentWidth), typeof(double), typeof(ShapesList), default(double), BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
         {
         });

        public double ParentWidth
        {
            get { return (double)GetValue(ParentWidthProperty); }
            set { SetValue(ParentWidthProperty, value); }
        }
        public ObservableCollection<ShapeItem> ShapeItems { get; set; }
        public Command RefreshCommand { get; }

        public ShapesList()
        {
            InitializeComponent();

            // Lets bindings clear the selection through Refresh.
            RefreshCommand = new Command(Refresh);

            // The order here is the contract for the switch in the selection handler, where index
            // 0 is Rectangle through index 6, ArrowDown.
            ShapeItems = new ObservableCollection<ShapeItem>()
            {
                new ShapeItem(){Name = "Rectangle" , Image="Images\\SquareBigN.png"},
                new ShapeItem(){Name = "Cloud" , Image="Images\\BubbleBigN.png"},
                new ShapeItem(){Name = "Circle" , Image="Images\\CircleBigN.png"},
                new ShapeItem(){Name = "ArrowLeft" , Image="Images\\ArrowLeftBigN.png"},
                new ShapeItem(){Name = "ArrowRight" , Image="Images\\ArrowRightBigN.png"},
                new ShapeItem(){Name = "ArrowUp" , Image="Images\\ArrowUpBigN.png"},
                new ShapeItem(){Name = "ArrowDown" , Image="Images\\ArrowDownBigN.png"},
            };



            // Rounds the item count up until the larger of it and SpanCount is a multiple of the
            // smaller, so the height covers whole rows; for example, with a SpanCount of 4, 7
            // fails (7 % 4 = 3) and 8 passes, giving two rows.
            int itemLength = ShapeItems.Count;

            while (true)
            {
                if (Math.Max(itemLength, SfShapeListLayout.SpanCount) % Math.Min(itemLength, SfShapeListLayout.SpanCount) == 0)
                    break;
                itemLength++;
            }

            // Rows times ItemSize: with the 8 and 4 from above, this is 2 * ItemSize.
            double height = (itemLength) * ItemSize / SfShapeListLayout.SpanCount;
            var width = ParentWidth / ShapeItems.Count;
            ItemsSource = ShapeItems;
            HeightRequest = height;
            WidthRequest = width;

            SelectionChanged += SFShapeList_SelectionChanged;
        }
        private void SFShapeList_SelectionChanged(object sender, Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs e)
        {
            // Only the first newly added item is used.
            var item = (ShapeItem)e.AddedItems.First();

            // Maps position to Shape; an index outside 0–6, such as -1 when the item isn't in
            // ShapeItems, matches no case and leaves SelectedShape unchanged.
            switch (ShapeItems.ToList().IndexOf(item))
            {
                case 0:
                    SelectedShape = Shape.Rectangle;
                    break;
                case 1:
                    SelectedShape = Shape.Cloud;
                    break;
                case 2:
                    SelectedShape = Shape.Circle;
                    break;
                case 3:
                    SelectedShape = Shape.ArrowLeft;
                    break;
                case 4:
                    SelectedShape = Shape.ArrowRight;
                    break;
                case 5:
                    SelectedShape = Shape.ArrowUp;
                    break;
                case 6:
                    SelectedShape = Shape.ArrowDown;
                    break;
            }
            SelectedShapeName = item.Name;
            SelectedShapeImage = item.Image;
            // Tests the value after the switch, so it also covers the case where SelectedShape
            // kept its earlier value.
            if (SelectedShape == Shape.Rectangle)
            {
                IsRectangleSelected = true;
            }
            else
            {
                IsRectangleSelected = false;
            }
        }

        public void Refresh()
        {
            // Nulling SelectedItem clears the list's selection without touching SelectedShape or
            // the name and image bindables.
            SelectedItem = null;
        }
    }
}
