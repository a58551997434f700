/*
 * Shows caller-supplied content in a popup over a semi-transparent black layer, both placed in a
 * single grid that stays the popup's own base content. Assigning Content goes through a bindable
 * property whose change callback adds the view to the grid and raises it above the shade. Once the
 * popup gets a parent, it sizes itself to that parent and follows the parent's SizeChanged events.
 * Dismiss removes that handler before closing.
 */
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    [ContentProperty(nameof(Content))]
    public class MatrixPopup : Xamarin.CommunityToolkit.UI.Views.Popup
    {
        #region Properties

        /// <summary>
        /// The change callback forwards the new value to setContent, which ignores anything that is
        /// null or not a View.
        /// </summary>
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(
                "Content",
                typeof(Xamarin.Forms.View),
                typeof(MatrixPopup),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    ((MatrixPopup)bindable).setContent(newValue as Xamarin.Forms.View);
                });

        /// <summary>
        /// Hides Popup.Content, so XAML content (through the ContentProperty attribute) lands here,
        /// while base.Content keeps holding the grid.
        /// </summary>
        public new Xamarin.Forms.View Content
        {
            get { return (Xamarin.Forms.View)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        private Xamarin.Forms.Grid mainContainer { get; set; }
        private ShadowField shadowField { get; set; }

        #endregion

        #region Methods

        public MatrixPopup()
        {
            // Taps outside the popup do not close it; it closes through Dismiss.
            this.IsLightDismissEnabled = false;

            shadowField = new ShadowField()
            {
                BackgroundColor = Xamarin.Forms.Color.Black,
                Opacity = 0.4,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };

            mainContainer = new Xamarin.Forms.Grid();
            mainContainer.Children.Add(shadowField);

            base.Content = mainContainer;
        }

        private void setContent(Xamarin.Forms.View content)
        {
            if (content != null)
            {
                mainContainer.Children.Add(content);
                // The content and the shade share the grid's only cell, so RaiseChild puts the
                // content on top in z-order.
                mainContainer.RaiseChild(content);
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            if (this.Parent is VisualElement parent)
            {
                setSize(parent.Width, parent.Height);

                // Removing the handler before adding it keeps a single subscription if OnParentSet
                // runs again with the same parent.
                parent.SizeChanged -= ParentView_SizeChanged;
                parent.SizeChanged += ParentView_SizeChanged;
            }
        }
        private void ParentView_SizeChanged(object sender, EventArgs e)
        {
            if (sender is VisualElement parent)
            {
                setSize(parent.Width, parent.Height);
            }
        }
        private void setSize(double width, double height)
        {
            // Width and Height stay at -1 before the first layout pass, so -1 becomes 0 and a
            // measured 800 stays 800.
            var _width = width > -1 ? width : 0;
            var _height = height > -1 ? height : 0;

            this.Size = new Xamarin.Forms.Size(_width, _height);
        }
        /// <summary>
        /// Hides the base Dismiss so that the size handler is taken off the current parent before
        /// the popup closes.
        /// </summary>
        public new void Dismiss(object result)
        {
            if (this.Parent is VisualElement parent)
            {
                parent.SizeChanged -= ParentView_SizeChanged;
            }

            base.Dismiss(result);
        }
        #endregion
    }
}
