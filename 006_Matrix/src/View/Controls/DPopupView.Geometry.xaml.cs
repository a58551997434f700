/*
 * Positions the popup on screen. If a sender is set and relative positioning is on, it sums the
 * sender's X/Y with those of every ancestor and offsets the popup from that point by
 * RelativePosition. It stores the result in both PopupX/PopupY and the popup's translation, then
 * pulls the popup back where it overflows MasterParent's right or bottom edge. Otherwise it copies
 * layout options, size requests and translation from the template's root view onto the popup
 * itself, adding PopupTransX/Y.
 */
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public partial class DPopupView : ContentView
    {
        void SetPopupGeometry()
        {
            if (Sender != null && EnableRelativePosition)
            {
                // b is the corner inset used by some cases below; it stays 0 unless
                // AccurateAlignment is set and a radius property is found.
                dynamic b = 0;
                var ParentObj = Sender.ParentView;

                SenderX = Sender.X;
                SenderY = Sender.Y;

                // X and Y are relative to the parent, so adding every ancestor's offset gives the
                // sender's position relative to the topmost view; e.g. X 10 inside a parent at 40
                // inside a root at 0 gives SenderX 50.
                while (ParentObj != null)
                {
                    SenderX += ParentObj.X;
                    SenderY += ParentObj.Y;
                    ParentObj = ParentObj.ParentView;
                }

                if (AccurateAlignment)
                {
                    // If both properties exist, BorderRadius wins because it is checked second; a
                    // radius of 20 gives b = 5.
                    if (Sender.GetType().GetProperty("CornerRadius") != null)
                        b = Sender.CornerRadius / 4;
                    if (Sender.GetType().GetProperty("BorderRadius") != null)
                        b = Sender.BorderRadius / 4;
                }

                switch (RelativePosition)
                {
                    case RelativePositionEnum.Left:

                        // Left puts the popup's right edge on the sender's left edge, with their
                        // tops aligned.
                        PopupX = currentPopup.TranslationX = SenderX - currentPopup.Width + PopupTransX;
                        PopupY = currentPopup.TranslationY = SenderY + PopupTransY;

                        break;
                    case RelativePositionEnum.Top:
                        PopupX = currentPopup.TranslationX = SenderX + PopupTransX;
                        PopupY = currentPopup.TranslationY = SenderY - currentPopup.Height + PopupTransY;

                        break;
                    case RelativePositionEnum.TopLeft:
                        PopupX = currentPopup.TranslationX = SenderX - currentPopup.Width + PopupTransX;
                        PopupY = currentPopup.TranslationY = SenderY - currentPopup.Height + PopupTransY;

                        break;
                    case RelativePositionEnum.TopRight:
                        // Corner cases move the popup in by b toward the sender, so it sits nearer
                        // the rounded corner than the bounding box suggests.
                        PopupX = currentPopup.TranslationX = SenderX + Sender.Width + PopupTransX - b;
                        PopupY = currentPopup.TranslationY = SenderY - currentPopup.Height + PopupTransY + b;
                        break;
                    case RelativePositionEnum.Right:
                        PopupX = currentPopup.TranslationX = SenderX + Sender.Width + PopupTransX;
                        // b * 4 is the full radius again, e.g. 5 * 4 = 20.
                        PopupY = currentPopup.TranslationY = SenderY + PopupTransY + b * 4;
                        break;
                    case RelativePositionEnum.Bottom:

                        PopupX = currentPopup.TranslationX = SenderX + PopupTransX + b * 4;
                        PopupY = currentPopup.TranslationY = SenderY + Sender.Height + PopupTransY;
                        break;
                    case RelativePositionEnum.BottomInverse:
                        // BottomInverse aligns the popup's right edge with the sender's right
                        // edge, below it.
                        PopupX = currentPopup.TranslationX = SenderX + PopupTransX - currentPopup.Width + Sender.Width - b * 4;
                        PopupY = currentPopup.TranslationY = SenderY + Sender.Height + PopupTransY;
                        break;
                    case RelativePositionEnum.BottomLeft:

                        PopupX = currentPopup.TranslationX = SenderX - currentPopup.Width + PopupTransX + b;
                        PopupY = currentPopup.TranslationY = SenderY + Sender.Height + PopupTransY - b;
                        break;
                    case RelativePositionEnum.BottomRight:
                        PopupX = currentPopup.TranslationX = SenderX + Sender.Width + PopupTransX - b;
                        PopupY = currentPopup.TranslationY = SenderY + Sender.Height + PopupTransY - b;
                        break;
                }

                // Shifts the popup up by its overflow so its bottom meets MasterParent's; e.g.
                // PopupY 500, height 200, parent 600 gives TranslationY 400. PopupY keeps the
                // unclamped value.
                if ((PopupY + currentPopup.Height) > (MasterParent.Height))
                {
                    currentPopup.TranslationY = PopupY - ((PopupY + currentPopup.Height) - MasterParent.Height);
                }
                if ((PopupX + currentPopup.Width) > (MasterParent.Width))
                {
                    currentPopup.TranslationX = PopupX - ((PopupX + currentPopup.Width) - MasterParent.Width);
                }
            }
            else
            {
                if (PopupTemplate != null)
                {
                    dynamic btn = null;

                    if (PopupTemplate is ControlTemplate)
                    {
                        // For a ControlTemplate the popup is cast to Layout and its first child is
                        // the source of the values below.
                        btn = ((Layout)currentPopup).Children[0];
                    }
                    else
                        btn = currentPopup.Content;

                    // Copying options and size requests makes the popup take the same size and
                    // alignment as the template's content.
                    currentPopup.HorizontalOptions = btn.HorizontalOptions;
                    currentPopup.VerticalOptions = btn.VerticalOptions;
                    currentPopup.HeightRequest = btn.HeightRequest;
                    currentPopup.WidthRequest = btn.WidthRequest;
                    currentPopup.TranslationX = btn.TranslationX + PopupTransX;
                    currentPopup.TranslationY = btn.TranslationY + PopupTransY;
                }
            }
        }
    }
}
