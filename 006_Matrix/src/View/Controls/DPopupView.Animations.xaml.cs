/*
 * Animates the popup in and out and keeps it inside its parent's bounds. SetPopupStartingPosition
 * puts PopupView at the start value for the chosen AnimationMode: a full parent width or height
 * away, or AnimationStartingValue opacity or scale. Open dims ShadowField and animates PopupView
 * to opacity 1, scale 1 or zero offset. Close runs the reverse and then hides the view. Open and
 * Close are async void, so callers cannot await them, and a new call can start while an earlier
 * animation is still running. Tapping the shadow notifies listeners and can close the popup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;

namespace Matrix.View.Controls
{
    public partial class DPopupView : ContentView
    {
        private void SetPopupStartingPosition()
        {
            // Slide modes start one parent width or height away, on the side the slide comes from.
            // For example, SlideToLeft on a 400-wide parent starts at TranslationX 400 and moves
            // left to 0. None leaves the view unchanged.
            switch (AnimationMode)
            {
                case AnimationModeEnum.Fade:
                    PopupView.Opacity = AnimationStartingValue;

                    break;
                case AnimationModeEnum.Scale:
                    PopupView.Scale = AnimationStartingValue;

                    break;
                case AnimationModeEnum.SlideToLeft:
                    PopupView.TranslationX = MasterParent.Width;

                    break;
                case AnimationModeEnum.SlideToRight:
                    PopupView.TranslationX = -MasterParent.Width;

                    break;
                case AnimationModeEnum.SlideToTop:
                    PopupView.TranslationY = MasterParent.Height;

                    break;
                case AnimationModeEnum.SlideToBottom:
                    PopupView.TranslationY = -MasterParent.Height;

                    break;
                case AnimationModeEnum.None:
         
                    break;
            }
        }
        private async void Open(object sender)
        {
            PopupView.IsVisible=true;

            // The shadow is only dimmed to 0.05 opacity. The 400 ms fade-in that follows runs for
            // every mode, so in Fade mode the second fade below starts from opacity 1 already.
            await ShadowField.FadeTo(0.05, 250, Easing.CubicIn);

            await PopupView.FadeTo(1, 400, Easing.CubicIn);
            // Assigning the target value after each await keeps the end state exact even if the
            // animation was cancelled before reaching it.
            PopupView.Opacity = 1;
            switch (AnimationMode)
            {
                case AnimationModeEnum.Fade:
                    await PopupView.FadeTo(1, 400, Easing.CubicIn);
                    PopupView.Opacity = 1;

                    break;
                case AnimationModeEnum.Scale:
                    await PopupView.ScaleTo(1, 300, Easing.CubicIn);
                    PopupView.Scale = 1;

                    break;
                case AnimationModeEnum.SlideToLeft:
                    // TranslateTo moves X to 0 but Y to -20. Only TranslationX is reset
                    // afterwards, so TranslationY stays at -20.
                    await PopupView.TranslateTo(0, -20, 200, Easing.CubicIn);
                    PopupView.TranslationX = 0;

                    break;
                case AnimationModeEnum.SlideToRight:
                    await PopupView.TranslateTo(0, -20, 200, Easing.CubicIn);
                    PopupView.TranslationX = 0;

                    break;
                case AnimationModeEnum.SlideToTop:
                    await PopupView.TranslateTo(-20, 0, 200, Easing.CubicIn);
                    PopupView.TranslationY = 0;

                    break;
                case AnimationModeEnum.SlideToBottom:
                    await PopupView.TranslateTo(-20, 0, 200, Easing.CubicIn);
                    PopupView.TranslationY = 0;

                    break;
                case AnimationModeEnum.None:

                    break;
            }
        }
        private async void Close()
        {
            // Each branch animates to the same start value that SetPopupStartingPosition sets,
            // taking 300 ms.
            switch (AnimationMode)
            {
                case AnimationModeEnum.Fade:
                    await PopupView.FadeTo(AnimationStartingValue, 300, Easing.CubicIn);

                    break;
                case AnimationModeEnum.Scale:
                    await PopupView.ScaleTo(AnimationStartingValue, 300, Easing.CubicIn);

                    break;
                case AnimationModeEnum.SlideToLeft:
                    await PopupView.TranslateTo((double)MasterParent.Width, -20, 300, Easing.CubicIn);

                    break;
                case AnimationModeEnum.SlideToRight:
                    await PopupView.TranslateTo(-(double)MasterParent.Width, -20, 300, Easing.CubicIn);

                    break;
                case AnimationModeEnum.SlideToTop:
                    await PopupView.TranslateTo(-20, (double)MasterParent.Height, 300, Easing.CubicIn);

                    break;
                case AnimationModeEnum.SlideToBottom:
                    await PopupView.TranslateTo(-20, -(double)MasterParent.Height, 300, Easing.CubicIn);

                    break;
                case AnimationModeEnum.None:

                    break;
            }

            // The shadow fades out only after the popup animation completes. The view is then
            // hidden so it is no longer drawn or tapped.
            await ShadowField.FadeTo(0, 250, Easing.CubicOut);

            PopupView.IsVisible=false;
        }

        private void CurrentPopup_SizeChanged(object sender, EventArgs e)
        {
            // On overflow the offset becomes parent size minus popup size. For example, PopupY
            // 500, height 200 and parent height 600 give TranslationY 400. Without overflow the
            // translation is left unchanged.
            if (PopupY + currentPopup.Height > MasterParent.Height)
            {
                currentPopup.TranslationY =PopupY -  (PopupY + currentPopup.Height - MasterParent.Height);
            }
            if (PopupX + currentPopup.Width > MasterParent.Width)
            {
                currentPopup.TranslationX = PopupX - (PopupX + currentPopup.Width - MasterParent.Width);
            }
        }
        private void ShadowField_Tapped(object sender, EventArgs e)
        {
            // Listeners run in this order: the event with null args, the single command, then each
            // list entry, skipping null entries or commands. Closing starts only after all of
            // them.
            ShadowFieldTapped?.Invoke(this, null);
            ShadowFieldTappedCommand?.Execute(ShadowFieldTappedCommandParameter);
            foreach (var item in ShadowFieldTappedCommandsList)
            {
                item?.Command?.Execute(item.CommandParameter);
            }

            if (EnableShadowFieldTapToClose)
            {
                ClosePopup();
            }
        }

        private void DPopupView_SizeChanged(object sender, EventArgs e)
        {
            // Geometry is recomputed for the new size, and checkOpen is cleared afterwards.
            SetPopupGeometry();
            checkOpen = false;
        }
    }
}
