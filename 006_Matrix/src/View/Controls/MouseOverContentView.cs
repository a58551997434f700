/*
 * Swaps a ContentView's background to a hover color and back, driven by callers that invoke
 * MouseEnter and then MouseExit. The background in effect before the swap is kept in a private
 * field, and MouseExit restores it. IsMouseOver reflects the current state for bindings, and
 * MouseOver notifies listeners when the pointer enters.
 */
using System;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class MouseOverContentView : Xamarin.Forms.ContentView
    {
        #region Event

        /// <summary>
        /// Raised with null EventArgs at the start of MouseEnter, before IsMouseOver or the colors
        /// change.
        /// </summary>
        public event OnMouseOverDelegate MouseOver;
        public delegate void OnMouseOverDelegate(object sender, EventArgs e);

        #endregion

        #region Properties

        public static readonly BindableProperty IsMouseOverProperty =
            BindableProperty.Create(
                "IsMouseOver",
                typeof(bool),
                typeof(MouseOverContentView),
                false,
                BindingMode.OneWay,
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
                typeof(MouseOverContentView),
                Xamarin.Forms.Color.LightGray,
                BindingMode.OneWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                });

        public Xamarin.Forms.Color MouseOverBackgroundColor
        {
            get { return (Xamarin.Forms.Color)GetValue(MouseOverBackgroundColorProperty); }
            set { SetValue(MouseOverBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Holds the background saved by the last swapping MouseEnter; it keeps its default Color
        /// value until the first swap.
        /// </summary>
        private Xamarin.Forms.Color _backgroundColor { get; set; }

        #endregion

        #region Methods

        public MouseOverContentView()
        {
            
        }

        public void MouseEnter()
        {
            this.MouseOver?.Invoke(this, null);

            this.IsMouseOver = true;

            // If the hover color already equals the current background, nothing is saved or
            // changed.
            if (this.MouseOverBackgroundColor != this.BackgroundColor)
            {
                this._backgroundColor = this.BackgroundColor;
                this.BackgroundColor = this.MouseOverBackgroundColor;
            }
        }

        public void MouseExit()
        {
            this.IsMouseOver = false;

            // Example: with a White background and LightGray hover, MouseEnter saves White and
            // shows LightGray, and this check then finds White differing and restores it.
            if (this._backgroundColor != this.BackgroundColor)
            {
                this.BackgroundColor = this._backgroundColor;
            }
        }

        #endregion
    }
}
