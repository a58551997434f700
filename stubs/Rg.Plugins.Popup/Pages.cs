// Stand-in for Rg.Plugins.Popup: PopupPage, a ContentPage shown above the main page by PopupNavigation.
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Interfaces.Animations;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Pages")]
[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Animations")]

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// Nothing in this stub reads this value, so a tap on the background never closes the page.
        /// In Rg.Plugins.Popup, a true value makes such a tap pop the page.
        /// </summary>
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public IPopupAnimation Animation { get; set; } = new ScaleAnimation();

        protected internal virtual void OnAppearingAnimationEnd() { }

        protected internal virtual void OnDisappearingAnimationBegin() { }
    }
}
