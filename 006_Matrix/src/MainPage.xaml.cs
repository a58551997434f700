/*
 * Gives code outside the page static alert helpers that run on the main thread, show the dialog on
 * the app's current main page and mark that page busy while it is open.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Matrix
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

        //displayalert de edilecek async
        public static async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)

        {
            // Stays false until the awaited main-thread callback stores the tapped button's
            // result, so the return below sees the user's choice.
            bool ok = false;

            await Device.InvokeOnMainThreadAsync(async () => {
                Application.Current.MainPage.IsBusy = true;
                ok = await Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
                Application.Current.MainPage.IsBusy = false;
            });

            return ok;
        }
        public static async Task<bool> DisplayAlert(string title, string message, string cancel)

        {

            await Device.InvokeOnMainThreadAsync(async () => {
                Application.Current.MainPage.IsBusy = true;
                await Application.Current.MainPage.DisplayAlert(title, message, cancel);
                Application.Current.MainPage.IsBusy = false;
            });

            // A single-button alert has no choice to report, so true comes back once it is
            // dismissed.
            return true;
        }

    }
}
