/*
 * Renders DLabel on UWP as a single line and keeps its text fitted to the label's size in one of
 * two ways. With AutoResizeFontSize, the font is scaled down from the size captured at setup until
 * the text, measured on one unconstrained line, fits both width and height. Otherwise only height
 * is fitted, and the text is cut in the middle with an ellipsis, using an average character width
 * measured from the text. Text, Width and Height changes on the label drive each refit through
 * SetTextSize.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Documents;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using LabelRenderer = Xamarin.Forms.Platform.UWP.LabelRenderer;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Controls.DLabel), typeof(Matrix.UWP.Renderers.DLabelRenderer))]
namespace Matrix.UWP.Renderers
{
    public class DLabelRenderer : LabelRenderer
    {
        /// <summary>
        /// Makes SetTextSize return at once when it is entered while an earlier call is still
        /// running.
        /// </summary>
        private bool _isResizing;
        /// <summary>
        /// Font size the native control had when the element was attached. Every refit scales from
        /// this value, so repeated shrinking doesn't compound.
        /// </summary>
        private double _originalFontSize;
        protected override void OnElementChanged(Xamarin.Forms.Platform.UWP.ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                if (Element is Matrix.View.Controls.DLabel label)
                {
                    Control.TextTrimming = TextTrimming.CharacterEllipsis;
                    Control.TextWrapping = TextWrapping.NoWrap;
                    Control.MaxLines = 1;
                    _originalFontSize = Control.FontSize;

                    // Only the non-auto mode truncates at setup; the auto mode first sizes on the
                    // next Text, Width or Height change.
                    if (label.AutoResizeFontSize == false)
                    {
                        UpdateTruncatedText();
                    }

                    // Subscribe to property changes to handle size changes or text changes
                    label.PropertyChanged += OnLabelPropertyChanged;

                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Element is Matrix.View.Controls.DLabel label)
                {
                    // Unhooked on dispose so the label stops calling into a released renderer.
                    label.PropertyChanged -= OnLabelPropertyChanged;
                }
            }
            base.Dispose(disposing);
        }

        private void OnLabelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Xamarin.Forms.Label.TextProperty.PropertyName ||
                e.PropertyName == Xamarin.Forms.VisualElement.WidthProperty.PropertyName ||
                e.PropertyName == Xamarin.Forms.VisualElement.HeightProperty.PropertyName)
            {
                SetTextSize();
            }
        }

        private void UpdateTruncatedText()
        {
            if (Control != null)
            {
                if (Element is Matrix.View.Controls.DLabel label)
                {
                    // Truncation always starts from label.Text rather than Control.Text, so an
                    // already shortened string isn't shortened again.
                    double characterWidth = GetCharacterWidth(label.Text, Control);
                    Control.Text = TruncateMiddle(label.Text, label.Width, characterWidth);
                }
            }
        }

        private void SetTextSize()
        {
            if (_isResizing)
                return;
            _isResizing = true;
            try
            {
                if (Control != null)
                {
                    if (Element is Matrix.View.Controls.DLabel label)
                    {
                        // A detached TextBlock at the original font size is measured, so the
                        // result doesn't depend on the reduced size currently on the control.
                        var textBlock = new TextBlock
                        {
                            Text = Control.Text,
                            FontFamily = Control.FontFamily,
                            FontSize = _originalFontSize,
                            TextWrapping = Control.TextWrapping,
                            MaxLines = Control.MaxLines,
                            TextTrimming = Control.TextTrimming
                        };

                        if (label.AutoResizeFontSize)
                        {
                            // Infinite bounds make DesiredSize the natural size of the text on one
                            // line.
                            textBlock.Measure(new Windows.Foundation.Size(
                                double.PositiveInfinity,
                                double.PositiveInfinity));

                            var measuredHeight = textBlock.DesiredSize.Height;
                            var measuredWidth = textBlock.DesiredSize.Width;

                            var availableHeight = label.Height;
                            var availableWidth = label.Width;

                            var adjustedHeightFontSize = _originalFontSize;
                            var adjustedWidthFontSize = _originalFontSize;

                            // Calculate adjusted font size based on height
                            if (measuredHeight > availableHeight)
                            {
                                double heightScaleFactor = availableHeight / measuredHeight;
                                adjustedHeightFontSize = _originalFontSize * heightScaleFactor;
                            }

                            // Calculate adjusted font size based on width
                            if (measuredWidth > availableWidth)
                            {
                                double widthScaleFactor = availableWidth / measuredWidth;
                                adjustedWidthFontSize = _originalFontSize * widthScaleFactor;
                            }
                            // Example: original size 20, text measured 200 wide and 30 high, label
                            // 100 by 40. The width factor 0.5 gives 10, the height fits and stays
                            // 20, and Math.Min picks 10.
                            var newFontSize = Math.Min(adjustedHeightFontSize, adjustedWidthFontSize);

                            Control.FontSize = newFontSize;
                        }
                        else
                        {
                            // Width is bounded by the label, and only height can reduce the font
                            // here; width is handled by the middle truncation that follows.
                            textBlock.Measure(new Windows.Foundation.Size(
                                  label.Width,
                                  double.PositiveInfinity));
                            var measuredHeight = textBlock.DesiredSize.Height;
                            var availableHeight = label.Height;
                            if (measuredHeight > availableHeight)
                            {
                                double heightScaleFactor = availableHeight / measuredHeight;
                                Control.FontSize = _originalFontSize * heightScaleFactor;
                            }
                            else
                            {
                                Control.FontSize = _originalFontSize;
                            }
                            UpdateTruncatedText();
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
            }
            finally
            {
                // Cleared in finally so an exception during measuring doesn't leave every later
                // call blocked.
                _isResizing = false;
            }
        }

        private string TruncateMiddle(string text, double labelWidth, double charWidth)
        {
            // A zero charWidth would make the fitting character count infinite.
            if (string.IsNullOrEmpty(text) || charWidth == 0)
            {
                return string.Empty;
            }

            // -1 is the Xamarin.Forms width of a view not yet laid out, so the text is left whole.
            if (labelWidth == -1)
            {
                return text;
            }

            // Calculate the number of characters that can fit in the label width
            double numChars = labelWidth / charWidth;
            if (text.Length <= numChars)
            {
                return text;
            }

            // Example: 20 characters, labelWidth 100, charWidth 10. That gives numChars 10,
            // numCharsFromEnd 5 and numCharsFromStart 10-5-3=2, so the result is 2 + "..." + 5 =
            // 10 characters.
            int maxTextLength = (int)Math.Round(numChars, MidpointRounding.AwayFromZero);

            // Calculate the number of characters to keep from the end
            int numCharsFromEnd = (int)Math.Round(maxTextLength * 0.5, MidpointRounding.AwayFromZero);

            // Calculate the number of characters to keep from the start
            int numCharsFromStart = maxTextLength - numCharsFromEnd - 3; // 3 for ellipsis

            // Ensure at least one character from the start
            if (numCharsFromStart < 1)
            {
                // Example: maxTextLength 4 gives end 2 and start -1, which becomes start 1 and end
                // 1, so the result is 1 + "..." + 1.
                numCharsFromEnd--;
                numCharsFromStart = 1;
            }

            return text.Substring(0, numCharsFromStart) + "..." + text.Substring(text.Length - numCharsFromEnd);
        }

        private double GetCharacterWidth(string text, TextBlock textBlock)
        {
            if (string.IsNullOrEmpty(text) || textBlock == null)
            {
                // An empty text returns 10, and TruncateMiddle then returns an empty string for it
                // anyway.
                return 10; // Return a default value
            }

            var tempTextBlock = new TextBlock
            {
                Text = text,
                FontSize = textBlock.FontSize,
                FontFamily = textBlock.FontFamily
            };

            tempTextBlock.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
            // Average width per character over the whole string; for example, "Hello" measured 40
            // wide gives 8.
            return tempTextBlock.DesiredSize.Width / text.Length;
        }
    }
}
