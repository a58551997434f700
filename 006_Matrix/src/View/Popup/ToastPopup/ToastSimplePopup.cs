/*
 * Shows a message in a centered black, rounded frame with white text as a popup, then closes
 * itself after a delay. The constructor builds the content and stores the delay in milliseconds;
 * OnAppearing waits that long and then pops the popup stack.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;


namespace Matrix.View.Popup.ToastPopup
{
    public class ToastSimplePopup : PopupPage
    {
        private int duration;

        public ToastSimplePopup(string message, float durationInSeconds = 3.0f)
        {
            // The cast truncates, so 3.0 seconds becomes 3000 ms and 1.2505 becomes 1250 ms.
            duration = (int)(durationInSeconds * 1000); // convert to ms

            Content = new Frame
            {
                BackgroundColor = Color.Black,
                CornerRadius = 8,
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Content = new Label
                {
                    Text = message,
                    TextColor = Color.White,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };

            // Tapping outside does not close it; only the timer in OnAppearing does.
            CloseWhenBackgroundIsClicked = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Being async void, OnAppearing returns to the caller at this await, and the pop runs
            // once the delay ends.
            await Task.Delay(duration); // visible for X seconds
            await PopupNavigation.Instance.PopAsync();
        }
    }


}
