/*
 * Adds hover styling and click-triggered rotation to a Xamarin.Forms button. MouseEnter saves the
 * current background, text colour, font attributes and image into the Normal properties, then
 * applies the mouse-over values. MouseExit writes the saved values back, so the two must be called
 * as a pair with MouseEnter first. Clicks and AnimateCommand both run Animate, which picks a
 * rotation from AnimationMode and uses AnimationValue, AnimationSpeed and AnimationEasing. The
 * private animated flag is shared between overlapping Animate runs.
 */
using Xamarin.Forms;
using System;
using Newtonsoft.Json;
using static Xamarin.Essentials.Permissions;
using System.Windows.Input;
using Syncfusion.XForms.Buttons;

namespace Matrix.View.Controls
{
    public class DOverButton : Button
    {
        /// <summary>
        /// Rotate180 sets this before its rotation starts, while the other modes set it only after
        /// their rotation completes. Animate returns at once while it is true and clears it at the
        /// end of each run.
        /// </summary>
        private bool animated;

        /// <summary>
        /// Set by MouseEnter and MouseExit; assigning it directly changes no styling, because the
        /// change callback is empty.
        /// </summary>
        public static readonly BindableProperty IsMouseOverProperty = BindableProperty.Create(propertyName: "IsMouseOver",
        returnType: typeof(bool),
        declaringType: typeof(DOverButton),
        defaultValue: false,
        propertyChanged: (bindable, value, newValue) =>
        {
        });

        public static readonly BindableProperty MouseOverBackgroundColorProperty = BindableProperty.Create(propertyName: "MouseOverBackgroundColor",
            returnType: typeof(Color),
            declaringType: typeof(DOverButton),
            defaultValue: Color.FromHex("1e90ff"),
            propertyChanged: (bindable, value, newValue) =>
            {
            });

        public static readonly BindableProperty MouseOverTextColorProperty = BindableProperty.Create(propertyName: "MouseOverTextColor",
            returnType: typeof(Color),
            declaringType: typeof(DOverButton),
            defaultValue: Color.White,
            propertyChanged: (bindable, value, newValue) =>
            {
            });

        public static readonly BindableProperty MouseOverFontAttributesProperty = BindableProperty.Create(propertyName: "MouseOverFontAttributes",
            returnType: typeof(FontAttributes),
            declaringType: typeof(DOverButton),
            defaultValue: FontAttributes.None,
            propertyChanged: (bindable, value, newValue) =>
            {
            });

        public static readonly BindableProperty MouseOverImageProperty = BindableProperty.Create(propertyName: "MouseOverImage",
        returnType: typeof(string),
        declaringType: typeof(DOverButton),
        defaultValue: null,
        propertyChanged: (bindable, value, newValue) =>
        {
        });

        /// <summary>
        /// Degrees that Rotate180 mode adds on each run; the other modes use fixed angles.
        /// </summary>
        public static readonly BindableProperty AnimationValueProperty = BindableProperty.Create(propertyName: "AnimationValue",
            returnType: typeof(double),
            declaringType: typeof(DOverButton),
            defaultValue: 180d,
            propertyChanged: (bindable, value, newValue) =>
            {
            });

        /// <summary>
        /// Duration in milliseconds passed to every rotation call.
        /// </summary>
        public static readonly BindableProperty AnimationSpeedProperty = BindableProperty.Create(propertyName: "AnimationSpeed",
            returnType: typeof(uint),
            declaringType: typeof(DOverButton),
            defaultValue: (uint)250,
            propertyChanged: (bindable, value, newValue) =>
            {
            });

        public static readonly BindableProperty AnimationEasingProperty = BindableProperty.Create(propertyName: "AnimationEasing",
            returnType: typeof(Easing),
            declaringType: typeof(DOverButton),
            defaultValue: Easing.BounceIn,
            propertyChanged: (bindable, value, newValue) =>
            {
            });

        public delegate void OnMouseOverDelegate(object sender, EventArgs e);
        /// <summary>
        /// Only Rotate180 rotates relative to the current angle; the other modes rotate to the
        /// absolute angles 180, 360 or 0.
        /// </summary>
        public enum Animation
        {
            None,
            Rotate180,
            Rotate180Back,
            Rotate360,
            Rotate360Back
        }

        public event OnMouseOverDelegate OnMouseOver;

        public bool IsMouseOver
        {
            get { return (bool)GetValue(IsMouseOverProperty); }
            set { SetValue(IsMouseOverProperty, value); }
        }

        public Color MouseOverBackgroundColor
        {
            get { return (Color)GetValue(MouseOverBackgroundColorProperty); }
            set { SetValue(MouseOverBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Captured from the live value by MouseEnter. Before the first MouseEnter it holds the
        /// type default, which an earlier MouseExit would apply.
        /// </summary>
        public Color NormalBackgroundColor { get; set; }
        public Color NormalBorderColor { get; set; }

        public Color MouseOverTextColor
        {
            get { return (Color)GetValue(MouseOverTextColorProperty); }
            set { SetValue(MouseOverTextColorProperty, value); }
        }

        private Color NormalTextColor { get; set; }

        public FontAttributes MouseOverFontAttributes
        {
            get { return (FontAttributes)GetValue(MouseOverFontAttributesProperty); }
            set { SetValue(MouseOverFontAttributesProperty, value); }
        }

        public string MouseOverImage
        {
            get { return (string)GetValue(MouseOverImageProperty); }
            set { SetValue(MouseOverImageProperty, value); }
        }

        /// <summary>
        /// A plain property, not bindable. It defaults to None, in which case clicks produce no
        /// rotation.
        /// </summary>
        public Animation AnimationMode { get; set; }

        public double AnimationValue
        {
            get { return (double)GetValue(AnimationValueProperty); }
            set { SetValue(AnimationValueProperty, value); }
        }

        public uint AnimationSpeed
        {
            get { return (uint)GetValue(AnimationSpeedProperty); }
            set { SetValue(AnimationSpeedProperty, value); }
        }

        public Easing AnimationEasing
        {
            get { return (Easing)GetValue(AnimationEasingProperty); }
            set { SetValue(AnimationEasingProperty, value); }
        }

        private FontAttributes NormalFontAttributes { get; set; }

        private string NormalImage { get; set; }

        /// <summary>
        /// Runs the same Animate as a click. It is only exposed here, not assigned to the button's
        /// Command.
        /// </summary>
        public ICommand AnimateCommand { get; set; }

        public DOverButton()
        {
            Clicked += DOverButtonClicked;
            AnimateCommand = new Command(Animate);
        }

        /// <summary>
        /// The order matters: normal values are captured before any mouse-over value is applied,
        /// otherwise MouseExit would restore the hover look. OnMouseOver fires first, with null
        /// arguments, before any styling changes.
        /// </summary>
        public void MouseEnter()
        {
            IsMouseOver = true;
            OnMouseOver?.Invoke(this, null);

            NormalBackgroundColor = BackgroundColor;
            NormalTextColor = TextColor;
            NormalFontAttributes = FontAttributes;
            NormalImage = (string)Image;

            TextColor = MouseOverTextColor;
            FontAttributes = MouseOverFontAttributes;

            // The image is swapped only when a mouse-over image is set and differs from the
            // current one, so a null MouseOverImage keeps the normal image.
            if (MouseOverImage != null && MouseOverImage != NormalImage)
            {
                Image = MouseOverImage;
            }

            if (MouseOverBackgroundColor != NormalBackgroundColor)
            {
                BackgroundColor = MouseOverBackgroundColor;
            }
        }

        /// <summary>
        /// Restores the values MouseEnter captured. The image test matches the one in MouseEnter,
        /// so only an image that was swapped is put back.
        /// </summary>
        public void MouseExit()
        {
            IsMouseOver = false;

            BackgroundColor = NormalBackgroundColor;
            TextColor = NormalTextColor;
            FontAttributes = NormalFontAttributes;

            if (MouseOverImage != null && MouseOverImage != NormalImage)
            {
                Image = NormalImage;
            }

            if (MouseOverBackgroundColor != NormalBackgroundColor)
            {
                BackgroundColor = NormalBackgroundColor;
            }
        }

        /// <summary>
        /// Being async void, it cannot be awaited, so callers get no signal when the rotation
        /// finishes.
        /// </summary>
        private async void Animate()
        {
            if (!animated)
            {
                switch (AnimationMode)
                {
                    case Animation.None:
                        break;
                    case Animation.Rotate180:
                        animated = true;
                        // RelRotateTo adds AnimationValue to the current Rotation, so repeated
                        // clicks accumulate: with the default of 180 the angle goes 180, 360, 540.
                        await this.RelRotateTo(AnimationValue, AnimationSpeed, AnimationEasing);
                        break;
                    case Animation.Rotate180Back:
                        if (!animated)
                        {
                            await this.RotateTo(180, AnimationSpeed, AnimationEasing);
                            animated = true;
                        }
                        else
                        {
                            await this.RotateTo(0, AnimationSpeed, AnimationEasing);
                            animated = false;
                        }
                        break;
                    case Animation.Rotate360:
                        if (!animated)
                        {
                            await this.RotateTo(360, AnimationSpeed, AnimationEasing);
                            animated = true;
                        }
                        else
                        {
                            await this.RotateTo(0, AnimationSpeed, AnimationEasing);
                            Rotation = 0;
                            animated = false;
                        }
                        break;
                    case Animation.Rotate360Back:
                        if (!animated)
                        {
                            await this.RotateTo(360, AnimationSpeed, AnimationEasing);
                            animated = true;
                        }
                        else
                        {
                            await this.RotateTo(0, AnimationSpeed, AnimationEasing);
                            animated = false;
                        }
                        break;
                    default:
                        break;
                }
                // Cleared after whichever mode ran, so the next click starts a fresh run.
                animated = false;
            }
        }

        /// <summary>
        /// Public handler attached in the constructor; calling it directly also starts the
        /// animation.
        /// </summary>
        public void DOverButtonClicked(object sender, EventArgs e)
        {
            Animate();
        }
    }
}
