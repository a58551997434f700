/*
 * Label that derives its font size from its size, using the measured Height and Width while
 * CanAutoFit is on, or HeightRequest otherwise. Setting FitHeight writes HeightRequest and
 * recomputes. Turning CanAutoFit on subscribes the label to its own Height and Width changes, so
 * the size is recomputed after layout.
 */
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class AutoFitLabel : Label
    {
        #region Constructors

        public AutoFitLabel() : base()
        {
            
        }

        #endregion


        #region Properties

        public double FitHeight
        {
            get => (double)GetValue(FitHeightProperty);
            set => SetValue(FitHeightProperty, value);
        }
        public bool CanAutoFit { get => (bool)GetValue(CanAutoFitProperty); set => SetValue(CanAutoFitProperty, value); }
        #region Bindable Properties

        public static readonly BindableProperty FitHeightProperty =
            BindableProperty.Create(nameof(FitHeight), typeof(double),
                typeof(AutoFitLabel), 0.0, propertyChanged: (bindable, oldValue, newValue) => 
                {
                    var title = (AutoFitLabel)bindable;
                    // HeightRequest is written before recomputing because the branch used when
                    // CanAutoFit is off reads it.
                    title.HeightRequest = (double)newValue;
                    title.SetPercentageFontSize();
                });




        

        public static readonly BindableProperty CanAutoFitProperty =
           BindableProperty.Create(nameof(CanAutoFit), typeof(bool), typeof(AutoFitLabel), false, propertyChanged: (bindable, oldValue, newValue) =>
           {
               var autofit = (AutoFitLabel)bindable;
               // The callback runs only when the value actually changes, so the handler is
               // attached once when it turns true and detached when it turns false.
               if ((bool)newValue)
               {
                   autofit.PropertyChanged += autofit.AutoFitLabel_PropertyChanged;
               }
               else
               {
                   autofit.PropertyChanged -= autofit.AutoFitLabel_PropertyChanged;
               }
           });

        #endregion

        #endregion
        public void SetPercentageFontSize()
        {
            if (CanAutoFit)
            {
                // Before layout the size is not positive, so nothing is computed until a later
                // Height or Width change.
                if (Height <= 0 || Width <= 0)
                {
                    return;
                }
                if (string.IsNullOrEmpty(Text) || string.IsNullOrWhiteSpace(Text))
                {
                    return;
                }
                // Font size is three quarters of the smaller side, floored: Height 40 and Width
                // 100 give 20 + 10 = 30.
                var minimumDimension = System.Math.Min(Height, Width);
                var fontSize1 = minimumDimension / 2;
                var fontSize2 = (minimumDimension / 2) + (fontSize1 / 2);
                FontSize = System.Math.Floor(fontSize2);
            }
            else
            {
                // Same ratio applied to HeightRequest: 30 gives 15 + 7.5 = 22.5, floored to 22.
                var fontSize1 =  HeightRequest / 2;
                var fontSize2 = fontSize1 + (fontSize1 / 2);
                FontSize = System.Math.Floor(fontSize2);

            }
        }

        private void AutoFitLabel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Height" || e.PropertyName == "Width")
            {
                SetPercentageFontSize();
            }
        }
    }
}
