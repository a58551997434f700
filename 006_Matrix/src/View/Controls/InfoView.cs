/*
 * Draws a horizontal row whose first child is a thin BoxView marker bar, styled by three bindable
 * properties: thickness, color and corner radius. A change to any of them goes through its
 * propertyChanged callback to a setter that gets the cached marker from InitializeMarker, creating
 * it on first use, and applies that one value. The constructor calls RefreshMarker, which reads
 * all three current values and applies them, then adds the marker to the row. A second, inner
 * StackLayout is created on first use by InitializeMainView and is cached the same way; SetSpacing
 * and RefreshView act on it, and RefreshView also puts the marker back at the front of the row if
 * it has been removed.
 */
using System.IO;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class InfoView : StackLayout
    {
        #region Bindable Properties

        /// <summary>
        /// Becomes the marker's WidthRequest. Because the marker fills the row's height, this is
        /// the bar's width: 3 by default.
        /// </summary>
        public static readonly BindableProperty MarkerThicknessProperty =
            BindableProperty.Create("MarkerThickness", typeof(double), typeof(InfoView), 3.0, defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((InfoView)bindable).SetMarkerThickness((double)newValue);
            });

        /// <summary>
        /// The callback runs only when the new value differs from the old one, so setting the same
        /// color again doesn't touch the marker.
        /// </summary>
        public static readonly BindableProperty MarkerColorProperty =
            BindableProperty.Create("MarkerColor", typeof(Color), typeof(InfoView), Color.FromHex("1e90ff"), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((InfoView)bindable).SetMarkerColor((Color)newValue);
            });

        /// <summary>
        /// The default of 1.5 is half the default width of 3, so the short ends of the bar are
        /// fully rounded.
        /// </summary>
        public static readonly BindableProperty MarkerCornerRadiusProperty =
            BindableProperty.Create("MarkerCornerRadius", typeof(CornerRadius), typeof(InfoView), new CornerRadius(1.5), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((InfoView)bindable).SetMarkerCornerRadius((CornerRadius)newValue);
            });

        #endregion Bindable Properties

        public InfoView()
        {
            // Horizontal, so the marker sits at the left and any later children line up after it.
            Orientation = StackOrientation.Horizontal;
            // Gap between the marker and whatever child follows it.
            Spacing = 6;

            // No property callback has fired yet, so this is where the marker is first created and
            // given the default values.
            var marker = RefreshMarker();
            if (marker != null)
            {
                this.Children.Add(marker);
            }
        }

        #region Properties
        /// <summary>
        /// Cached marker. It stays the same instance for the life of the control, so every setter
        /// and RefreshView style one shared bar.
        /// </summary>
        private BoxView _marker { get; set; }

        public double MarkerThickness
        {
            get => (double)GetValue(MarkerThicknessProperty);

            set => SetValue(MarkerThicknessProperty, value);
        }

        public Color MarkerColor
        {
            get => (Color)GetValue(MarkerColorProperty);

            set => SetValue(MarkerColorProperty, value);
        }

        public CornerRadius MarkerCornerRadius
        {
            get => (CornerRadius)GetValue(MarkerCornerRadiusProperty);

            set => SetValue(MarkerCornerRadiusProperty, value);
        }

        /// <summary>
        /// Creates the marker only when none is cached and otherwise returns the cached one. It is
        /// Start-aligned horizontally and fills vertically, so it shows as a vertical bar.
        /// </summary>
        internal BoxView InitializeMarker()
        {
            BoxView marker = this._marker;

            marker = marker ?? new BoxView { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Fill };

            this._marker = marker;
            return this._marker;
        }

        public void SetMarkerThickness(double widthRequest)
        {
            var marker = this.InitializeMarker();

            if (marker == null)
            {
                return;
            }

            marker.WidthRequest = widthRequest;
        }

        public void SetMarkerColor(Color color)
        {
            var marker = this.InitializeMarker();

            if (marker == null)
            {
                return;
            }

            marker.BackgroundColor = color;
        }

        public void SetMarkerCornerRadius(CornerRadius cornerRadius)
        {
            var marker = this.InitializeMarker();

            if (marker == null)
            {
                return;
            }

            marker.CornerRadius = cornerRadius;
        }

        /// <summary>
        /// Reads all three bindable values and pushes them through their setters, bringing the
        /// cached marker in line with the current properties, then returns it.
        /// </summary>
        public BoxView RefreshMarker()
        {
            var thickness = this.MarkerThickness;
            var color = this.MarkerColor;
            var cornerRadius = this.MarkerCornerRadius;

            #region Set Properties
            SetMarkerThickness(thickness);
            SetMarkerColor(color);
            SetMarkerCornerRadius(cornerRadius);
            #endregion Set Properties

            return this._marker;
        }

        /// <summary>
        /// Inner horizontal stack named "InfoViewMain", created on first use and then reused.
        /// </summary>
        private StackLayout _mainStack { get; set; }

        internal StackLayout InitializeMainView()
        {
            var stack = this._mainStack;

            stack = stack ?? new StackLayout { StyleId = "InfoViewMain", Orientation = StackOrientation.Horizontal };

            this._mainStack = stack;
            return this._mainStack;
        }

        /// <summary>
        /// Sets the spacing of the inner stack, not of this row, whose spacing stays at the
        /// constructor's 6.
        /// </summary>
        public void SetSpacing(double spacing)
        {
            var stack = this.InitializeMainView();

            if (stack == null)
            {
                return;
            }

            stack.Spacing = spacing;
        }

        public void RefreshView()
        {
            var stack = this.InitializeMainView();

            if (stack == null)
            {
                return;
            }

            // Clears the inner stack first.
            stack.Children.Clear();

            #region Set views

            // This gives back the same cached BoxView, with the current property values applied
            // again.
            var marker = this.RefreshMarker();

            // A view can have only one parent, so the marker stays the first child of this InfoView.
            if (!this.Children.Contains(marker))
            {
                this.Children.Insert(0, marker);
            }
            #endregion Set Views
        }

        #endregion Properties
    }
}
