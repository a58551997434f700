// Stand-in for Xamarin.CommunityToolkit's UWP part: BasePopup, and the PopupRenderer that shows one in a flyout (no screen here).
using Windows.UI.Xaml.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class BasePopup : VisualElement { }

    public class PopupRenderer : Flyout
    {
        public BasePopup Element { get; private set; }

        public void SetElement(BasePopup element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<BasePopup>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<BasePopup> e) { }
    }
}
