/*
 * Shows and hides the popup with an animation chosen by AnimationMode, fading the shadow layer
 * alongside it. OpenPopup and ClosePopup are paired: opening subscribes the size and tap handlers
 * and closing removes them, while the IsOpen guards keep a repeat call from subscribing twice.
 * Each raises a before event (Opening/Closing) and an after event (Opened/Closed) around the
 * awaited animations.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls;

public partial class DPopupView : ContentView
{
    async void ClosePopup()
    {
        if (this.IsOpen == false)
            return;

        // Unsubscribed first, so taps on the shadow or background during the closing animation
        // cannot trigger another close.
        this.SizeChanged -= DPopupView_SizeChanged;
        this.ShadowFieldTap.Tapped -= ShadowField_Tapped;
        this.BackgroundTap.Tapped -= ShadowField_Tapped;

        this.Closing?.Invoke(this, null);
        // IsOpen is cleared before the animation starts, so OpenPopup may run while this close is
        // still awaiting.
        this.IsOpen = false;

        switch (this.AnimationMode)
        {
            case AnimationModeEnum.Fade:
                this.popupAnimation = this.PopupView.FadeTo(0, this.AnimationSpeed, this.AnimationEasing);
                break;
            case AnimationModeEnum.Scale:
                this.popupAnimation = this.PopupView.ScaleTo(0, this.AnimationSpeed, this.AnimationEasing);
                break;
            // The slide offsets use the MasterParent size captured by OpenPopup. For example, with
            // a 400-wide parent, SlideToLeft moves the popup to X = 400 and SlideToRight to X =
            // -400.
            case AnimationModeEnum.SlideToLeft:
                this.popupAnimation = this.PopupView.TranslateTo((double)MasterParent.Width, 0, this.AnimationSpeed, this.AnimationEasing);
                break;
            case AnimationModeEnum.SlideToRight:
                this.popupAnimation = this.PopupView.TranslateTo(-(double)MasterParent.Width, 0, this.AnimationSpeed, this.AnimationEasing);
                break;
            case AnimationModeEnum.SlideToTop:
                this.popupAnimation = this.PopupView.TranslateTo(0, (double)MasterParent.Height, this.AnimationSpeed, this.AnimationEasing);
                break;
            case AnimationModeEnum.SlideToBottom:
                this.popupAnimation = this.PopupView.TranslateTo(0, -(double)MasterParent.Height, this.AnimationSpeed, this.AnimationEasing);
                break;
            case AnimationModeEnum.None:
                break;
        }

        await Task.WhenAll(this.ShadowField.FadeTo(0, this.AnimationSpeed), this.popupAnimation);

        // If OpenPopup ran during the await, IsOpen is true again, so hiding here would blank the
        // reopened popup.
        if (this.IsOpen)
            return;

        // Visibility, focus and input are switched off only after the animation, so the fade-out
        // stays visible.
        this.IsVisible = false;
        this.IsEnabled = false;
        this.IsTabStop = false;
        this.InputTransparent = true;

        this.InvalidateLayout();

        this.Closed?.Invoke(this, null);
    }

    async void OpenPopup(object sender)
    {
        if (this.IsOpen)
            return;

        this.SizeChanged += DPopupView_SizeChanged;
        this.ShadowFieldTap.Tapped += ShadowField_Tapped;
        this.BackgroundTap.Tapped += ShadowField_Tapped;

        this.Opening?.Invoke(this, null);

        this.oldSender = this.Sender = sender;

        // Walks up to the outermost VisualElement ancestor and keeps it as MasterParent, which
        // ClosePopup uses for slide distances.
        Element findParent = Parent;
        VisualElement mainParent = null;

        while (findParent?.Parent != null)
        {
            findParent = findParent.Parent;

            if (findParent is VisualElement visualChildView)
                mainParent = visualChildView;
        }

        this.MasterParent = mainParent;

        this.SetPopupGeometry();
        this.SetPopupStartingPosition();

        this.InputTransparent = false;
        this.IsTabStop = true;
        this.IsEnabled = true;
        this.IsVisible = true;

        this.IsOpen = true;
        this.checkOpen = true;

        // Non-slide modes clear any translation left by an earlier slide close.
        if (this.AnimationMode == AnimationModeEnum.None || this.AnimationMode == AnimationModeEnum.Fade || this.AnimationMode == AnimationModeEnum.Scale)
        {
            this.PopupView.TranslationX = 0;
            this.PopupView.TranslationY = 0;

            switch (this.AnimationMode)
            {
                case AnimationModeEnum.None:
                    break;
                case AnimationModeEnum.Fade:
                    this.popupAnimation = this.PopupView.FadeTo(1, this.AnimationSpeed, this.AnimationEasing);
                    break;
                case AnimationModeEnum.Scale:
                    this.popupAnimation = this.PopupView.ScaleTo(1, this.AnimationSpeed, this.AnimationEasing);
                    break;
            }
        }
        else
        {
            // Slide modes restore opacity and scale, which an earlier Fade or Scale close may have
            // left at 0.
            this.PopupView.Opacity = 1;
            this.PopupView.Scale = 1;
            this.popupAnimation = this.PopupView.TranslateTo(0, 0, this.AnimationSpeed, this.AnimationEasing);
        }

        await Task.WhenAll(new List<Task>() { this.ShadowField.FadeTo(this.ShadowFieldOpacity, this.AnimationSpeed), this.popupAnimation });

        this.Opened?.Invoke(this, null);
    }
}
