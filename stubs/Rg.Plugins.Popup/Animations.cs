// Stand-in for Rg.Plugins.Popup: the scale and move animations a popup plays on its content when pushed and popped.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation
    {
        void Preparing(View content, PopupPage page);
        void Disposing(View content, PopupPage page);
        Task Appearing(View content, PopupPage page);
        Task Disappearing(View content, PopupPage page);
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class MoveAnimation : Interfaces.Animations.IPopupAnimation
    {
        public uint DurationIn { get; set; } = 300;
        public uint DurationOut { get; set; } = 300;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Bottom;
        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Bottom;
        public bool HasBackgroundAnimation { get; set; } = true;

        public virtual void Preparing(View content, PopupPage page)
        {
            if (content == null) return;
            var (x, y) = Offset(PositionIn, page);
            content.TranslationX = x;
            content.TranslationY = y;
            // With HasBackgroundAnimation, this stub fades the Opacity of the whole page, popup
            // content included. Rg.Plugins.Popup fades only the page's background colour and
            // leaves the content opaque.
            if (HasBackgroundAnimation) page.Opacity = 0;
        }

        public virtual void Disposing(View content, PopupPage page)
        {
            if (content == null) return;
            content.TranslationX = content.TranslationY = 0;
            page.Opacity = 1;
        }

        public virtual Task Appearing(View content, PopupPage page) =>
            Task.WhenAll(content?.TranslateTo(0, 0, DurationIn, EasingIn) ?? Task.FromResult(true),
                HasBackgroundAnimation ? page.FadeTo(1, DurationIn, EasingIn) : Task.FromResult(true));

        public virtual Task Disappearing(View content, PopupPage page)
        {
            var (x, y) = Offset(PositionOut, page);
            return Task.WhenAll(content?.TranslateTo(x, y, DurationOut, EasingOut) ?? Task.FromResult(true),
                HasBackgroundAnimation ? page.FadeTo(0, DurationOut, EasingOut) : Task.FromResult(true));
        }

        static (double, double) Offset(MoveAnimationOptions position, Page page)
        {
            switch (position)
            {
                case MoveAnimationOptions.Left: return (-page.Width, 0);
                case MoveAnimationOptions.Right: return (page.Width, 0);
                case MoveAnimationOptions.Top: return (0, -page.Height);
                case MoveAnimationOptions.Bottom: return (0, page.Height);
                default: return (0, 0);
            }
        }
    }

    public class ScaleAnimation : MoveAnimation
    {
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;

        public ScaleAnimation()
        {
            PositionIn = PositionOut = MoveAnimationOptions.Center;
        }

        public override void Preparing(View content, PopupPage page)
        {
            base.Preparing(content, page);
            if (content != null) content.Scale = ScaleIn;
        }

        public override void Disposing(View content, PopupPage page)
        {
            base.Disposing(content, page);
            if (content != null) content.Scale = 1;
        }

        public override Task Appearing(View content, PopupPage page) =>
            Task.WhenAll(base.Appearing(content, page), content?.ScaleTo(1, DurationIn, EasingIn) ?? Task.FromResult(true));

        public override Task Disappearing(View content, PopupPage page) =>
            Task.WhenAll(base.Disappearing(content, page), content?.ScaleTo(ScaleOut, DurationOut, EasingOut) ?? Task.FromResult(true));
    }
}
