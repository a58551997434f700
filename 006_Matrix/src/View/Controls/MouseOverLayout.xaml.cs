/*
 * Defines a Frame, built from XAML with two content hosts (ContentT and MouseOverContent), that
 * reacts to hover calls made from outside. MouseEnter and MouseExit pick one of two modes each
 * time they run. If hover content is set, they toggle which host is visible. Otherwise they swap
 * the frame's background and border colors to the hover colors and back, saving the originals in
 * NormalBackgroundColor and NormalBorderColor. IsMouseOver follows each call, and OnMouseOver is
 * raised on entry. IsSelectable and SelectionBackgroundColor are only stored; no code in this
 * class reads them.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MouseOverLayout : Frame
    {
        #region Event

        /// <summary>
        /// Raised with null EventArgs after IsMouseOver has been set to true.
        /// </summary>
        public event OnMouseOverDelegate OnMouseOver;
        public delegate void OnMouseOverDelegate(object sender, EventArgs e);

        #endregion

        #region Properties

        /// <summary>
        /// The callback places the new view into the ContentT host; a null value, or one that is
        /// not a View, clears that host.
        /// </summary>
        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(
                "ContentTemplate",
                typeof(Xamarin.Forms.View),
                typeof(MouseOverLayout),
                null,
                BindingMode.TwoWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                    var container = bindable as MouseOverLayout;
                    var content = newValue as Xamarin.Forms.View;

                    container.ContentT.Content = content;
                });

        public Xamarin.Forms.View ContentTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }

        /// <summary>
        /// The callback fills the MouseOverContent host, and whether that host holds a view decides
        /// which hover mode MouseEnter and MouseExit use.
        /// </summary>
        public static readonly BindableProperty MouseOverContentTemplateProperty =
            BindableProperty.Create(
                "MouseOverContentTemplate",
                typeof(Xamarin.Forms.View),
                typeof(MouseOverLayout),
                null,
                BindingMode.TwoWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                    var container = bindable as MouseOverLayout;
                    var content = newValue as Xamarin.Forms.View;

                    container.MouseOverContent.Content = content;
                });

        public Xamarin.Forms.View MouseOverContentTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(MouseOverContentTemplateProperty); }
            set { SetValue(MouseOverContentTemplateProperty, value); }
        }

        /// <summary>
        /// Written by MouseEnter and MouseExit; with TwoWay binding, each change is pushed back to
        /// the bound source.
        /// </summary>
        public static readonly BindableProperty IsMouseOverProperty =
            BindableProperty.Create(
                "IsMouseOver",
                typeof(bool),
                typeof(MouseOverLayout),
                false,
                BindingMode.TwoWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                });

        public bool IsMouseOver
        {
            get { return (bool)GetValue(IsMouseOverProperty); }
            set { SetValue(IsMouseOverProperty, value); }
        }

        public static readonly BindableProperty MouseOverBackgroundColorProperty =
            BindableProperty.Create(
                "MouseOverBackgroundColor",
                typeof(Xamarin.Forms.Color),
                typeof(MouseOverLayout),
                Xamarin.Forms.Color.LightGray,
                BindingMode.TwoWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                });

        public Xamarin.Forms.Color MouseOverBackgroundColor
        {
            get { return (Xamarin.Forms.Color)GetValue(MouseOverBackgroundColorProperty); }
            set { SetValue(MouseOverBackgroundColorProperty, value); }
        }

        /// <summary>
        /// The Transparent default hides the border while hovering in color mode unless another
        /// color is set.
        /// </summary>
        public static readonly BindableProperty MouseOverBorderColorProperty =
            BindableProperty.Create(
                "MouseOverBorderColor",
                typeof(Xamarin.Forms.Color),
                typeof(MouseOverLayout),
                Xamarin.Forms.Color.Transparent,
                BindingMode.TwoWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                });

        public Xamarin.Forms.Color MouseOverBorderColor
        {
            get { return (Xamarin.Forms.Color)GetValue(MouseOverBorderColorProperty); }
            set { SetValue(MouseOverBorderColorProperty, value); }
        }

        /// <summary>
        /// Stored for bindings only; nothing in this class changes behavior based on it.
        /// </summary>
        public static readonly BindableProperty IsSelectableProperty =
            BindableProperty.Create(
                "IsSelectable",
                typeof(bool),
                typeof(MouseOverLayout),
                false,
                BindingMode.TwoWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                });

        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }

        /// <summary>
        /// The default comes from parsing a hex string; this class never reads the value.
        /// </summary>
        public static readonly BindableProperty SelectionBackgroundColorProperty =
            BindableProperty.Create(
                "SelectionBackgroundColor",
                typeof(Xamarin.Forms.Color),
                typeof(MouseOverLayout),
                Xamarin.Forms.Color.FromHex("1e90ff"),
                BindingMode.TwoWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                });

        public Xamarin.Forms.Color SelectionBackgroundColor
        {
            get { return (Xamarin.Forms.Color)GetValue(SelectionBackgroundColorProperty); }
            set { SetValue(SelectionBackgroundColorProperty, value); }
        }

        /// <summary>
        /// These are plain properties, not bindable. Each color-mode MouseEnter overwrites them,
        /// and MouseExit writes them back onto the frame.
        /// </summary>
        public Xamarin.Forms.Color NormalBackgroundColor { get; set; }
        public Xamarin.Forms.Color NormalBorderColor { get; set; }

        #endregion

        #region Methods

        public MouseOverLayout()
        {
            InitializeComponent();

            // Copies whatever ContentTemplate holds right after InitializeComponent; later
            // assignments reach ContentT through the property callback instead.
            this.ContentT.Content = this.ContentTemplate;
        }

        public void MouseEnter()
        {
            this.IsMouseOver = true;

            this.OnMouseOver?.Invoke(this, null);

            // The mode is chosen again on every call, so if hover content is set or cleared
            // between enter and exit, MouseExit takes the other branch from MouseEnter.
            if (this.MouseOverContent.Content != null)
            {
                this.ContentT.IsVisible = false;
                this.MouseOverContent.IsVisible = true;
            }
            else
            {
                // The current colors are saved before being overwritten so that MouseExit can
                // restore them.
                this.NormalBackgroundColor = this.BackgroundColor;
                this.NormalBorderColor = this.BorderColor;

                this.BackgroundColor = this.MouseOverBackgroundColor;
                this.BorderColor = this.MouseOverBorderColor;
            }
        }

        public void MouseExit()
        {
            this.IsMouseOver = false;

            if (this.MouseOverContent.Content != null)
            {
                this.MouseOverContent.IsVisible = false;
                this.ContentT.IsVisible = true;
            }
            else
            {
                this.BackgroundColor = this.NormalBackgroundColor;
                this.BorderColor = this.NormalBorderColor;
            }
        }

        #endregion
    }
}
