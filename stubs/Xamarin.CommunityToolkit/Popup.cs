// Stand-in for Xamarin.CommunityToolkit: Popup, shown over the current page by ShowPopupAsync, whose task ends with the result Dismiss gives.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class Popup : BasePopup
    {
        readonly TaskCompletionSource<object> result = new TaskCompletionSource<object>();

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup), propertyChanged: (b, o, n) => { if (n is View v) v.Parent = (Element)b; });

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        [TypeConverter(typeof(SizeTypeConverter))]
        public Size Size { get; set; }

        public bool IsLightDismissEnabled { get; set; } = true;

        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Center;
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Center;

        public Task<object> Result => result.Task;

        public event EventHandler<object> Dismissed;

        public void Dismiss(object result)
        {
            if (!this.result.TrySetResult(result)) return;
            Parent = null;
            Dismissed?.Invoke(this, result);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Content != null) SetInheritedBindingContext(Content, BindingContext);
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class NavigationExtensions
    {
        public static Task<object> ShowPopupAsync(this INavigation navigation, Popup popup)
        {
            // Only sets the popup's Parent to the top page and returns its result task: nothing is
            // drawn and IsLightDismissEnabled is never used, unlike the toolkit, which shows a
            // native popup.
            popup.Parent = navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.LastOrDefault() ?? Application.Current?.MainPage;
            return popup.Result;
        }
    }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init() { }
    }
}
