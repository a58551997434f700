/*
 * A content view that works as a button-like control with three looks: normal, hover and pressed.
 * Normal-state properties go straight to the named elements InnerFrame, OuterFrame, Img, Txt and
 * ContentT through their property-changed callbacks. The hover and pressed sets are only stored
 * until MouseEnter, MouseExit, ReactiveLayoutPressed and ReactiveLayoutReleased call ManageValues
 * to copy one set onto those elements. ReactiveLayout_PropertyChanged makes each hover value
 * follow its normal value, and each pressed value follow its hover value, until that value is set
 * separately. Gesture handlers and the public touch methods raise events and execute commands. The
 * read-only Current properties mirror what is on screen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReactiveLayout : ContentView
    {
        private bool animated;

        #region Normal State
        /// <summary>
        /// The callback pushes each new colour to InnerFrame and to CurrentFillingColor. Like every
        /// callback in this type, it runs only when the value changes, never for the default, so
        /// the constructor copies the default onto InnerFrame itself.
        /// </summary>
        public static readonly BindableProperty FillingColorProperty = BindableProperty.Create(propertyName: "FillingColor", returnType: typeof(Color), declaringType: typeof(ReactiveLayout), defaultValue: Color.LightGray, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                ReactiveLayout layout = (ReactiveLayout)bindable;
                layout.InnerFrame.BackgroundColor = (Color)newValue;
                layout.CurrentFillingColor = (Color)newValue;
            });
        public Color FillingColor
        {
            get => (Color)GetValue(FillingColorProperty);
            set => SetValue(FillingColorProperty, value);
        }
        /// <summary>
        /// The border colour is applied as OuterFrame's background and mirrored into
        /// CurrentBorderColor. The hover and pressed border colours follow it through
        /// ReactiveLayout_PropertyChanged until they are given their own value.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(propertyName: "BorderColor", returnType: typeof(Color), declaringType: typeof(ReactiveLayout), defaultValue: Color.Gray, defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: (bindable, value, newValue) =>
           {
               ReactiveLayout layout = (ReactiveLayout)bindable;
               layout.OuterFrame.BackgroundColor = (Color)newValue;
               layout.CurrentBorderColor = (Color)newValue;
           });

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }
        /// <summary>
        /// BorderWidth is applied as OuterFrame's padding, so a Thickness can give each side its
        /// own width. The default of 2 applies to all four sides.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(propertyName: "BorderWidth", returnType: typeof(Thickness), declaringType: typeof(ReactiveLayout), defaultValue: new Thickness(2), defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: (bindable, value, newValue) =>
           {
               ReactiveLayout layout = (ReactiveLayout)bindable;
               layout.OuterFrame.Padding = (Thickness)newValue;
           });
        public Thickness BorderWidth
        {
            get => (Thickness)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }
        /// <summary>
        /// The radius goes to OuterFrame.CornerRadius. MouseOverBorderRadius and
        /// PressedBorderRadius start at the same 7 and follow this value until they are set on
        /// their own.
        /// </summary>
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create(propertyName: "BorderRadius", returnType: typeof(float), declaringType: typeof(ReactiveLayout), defaultValue: 7f, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {
              ReactiveLayout layout = (ReactiveLayout)bindable;
              layout.OuterFrame.CornerRadius = (float)newValue;
          });
        public float BorderRadius
        {
            get => (float)GetValue(BorderRadiusProperty);
            set => SetValue(BorderRadiusProperty, value);
        }
        /// <summary>
        /// The image is shown through Img.Source and mirrored into CurrentImage.
        /// ManageValues("Restore") reads this property directly rather than a snapshot, so the
        /// latest value is what comes back after hovering.
        /// </summary>
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(propertyName: "Image", returnType: typeof(ImageSource), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {
              ReactiveLayout layout = (ReactiveLayout)bindable;
              layout.Img.Source = (ImageSource)newValue;
              layout.CurrentImage = (ImageSource)newValue;
          });
        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set
            {
                SetValue(ImageProperty, value);
            }
        }
        /// <summary>
        /// Only Img receives this style. Hover and pressed states swap in their own style objects
        /// via ManageValues, and Restore reapplies this one.
        /// </summary>
        public static readonly BindableProperty ImageStyleProperty = BindableProperty.Create(propertyName: "ImageStyle", returnType: typeof(Style), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {
              ReactiveLayout layout = (ReactiveLayout)bindable;
              layout.Img.Style = (Style)newValue;
          });
        public Style ImageStyle
        {
            get => (Style)GetValue(ImageStyleProperty);
            set
            {
                SetValue(ImageStyleProperty, value);
            }
        }

        /// <summary>
        /// The callback does nothing, so setting DisabledImage changes nothing on screen by itself.
        /// The value is read only when IsEnabled turns false in ReactiveLayout_PropertyChanged.
        /// </summary>
        public static readonly BindableProperty DisabledImageProperty = BindableProperty.Create(propertyName: "DisabledImage", returnType: typeof(ImageSource), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {
          });
        public ImageSource DisabledImage
        {
            get => (ImageSource)GetValue(DisabledImageProperty);
            set
            {
                SetValue(DisabledImageProperty, value);
            }
        }
        /// <summary>
        /// Text goes to Txt and CurrentText. With the null default, Txt shows no text, and the
        /// hover and pressed texts stay null until Text is set and cascades to them.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(propertyName: "Text", returnType: typeof(string), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: (bindable, value, newValue) =>
           {
               ReactiveLayout layout = (ReactiveLayout)bindable;
               layout.Txt.Text = (string)newValue;
               layout.CurrentText = (string)newValue;
           });
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
        /// <summary>
        /// The default white applies to the hover and pressed text colours as well. Setting
        /// TextColor carries a new colour down that chain.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(propertyName: "TextColor", returnType: typeof(Color), declaringType: typeof(ReactiveLayout), defaultValue: Color.White, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {
              ReactiveLayout layout = (ReactiveLayout)bindable;
              layout.Txt.TextColor = (Color)newValue;
              layout.CurrentTextColor = (Color)newValue;
          });
        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }
        /// <summary>
        /// FontFamily has no Current mirror. Null leaves Txt on the platform's default font.
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(propertyName: "FontFamily", returnType: typeof(string), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: (bindable, value, newValue) =>
         {
             ReactiveLayout layout = (ReactiveLayout)bindable;
             layout.Txt.FontFamily = (string)newValue;
         });
        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }
        /// <summary>
        /// The default of 19.0 is shared by the hover and pressed font sizes. A change here
        /// cascades to them while they still hold their followed value.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(propertyName: "FontSize", returnType: typeof(double), declaringType: typeof(ReactiveLayout), defaultValue: 19.0, defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: (bindable, value, newValue) =>
         {
             ReactiveLayout layout = (ReactiveLayout)bindable;
             layout.Txt.FontSize = (double)newValue;
         });
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }
        /// <summary>
        /// FontAttributes can combine flags such as bold and italic. The value reaches Txt here and
        /// the hover and pressed copies through the cascade.
        /// </summary>
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(propertyName: "FontAttributes", returnType: typeof(FontAttributes), declaringType: typeof(ReactiveLayout), defaultValue: FontAttributes.None, defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: (bindable, value, newValue) =>
         {
             ReactiveLayout layout = (ReactiveLayout)bindable;
             layout.Txt.FontAttributes = (FontAttributes)newValue;
         });
        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }
        /// <summary>
        /// TextDecorations behaves like FontAttributes: it is applied to Txt directly and flows on
        /// to MouseOverTextDecorations and PressedTextDecorations.
        /// </summary>
        public static readonly BindableProperty TextDecorationsProperty = BindableProperty.Create(propertyName: "TextDecorations", returnType: typeof(TextDecorations), declaringType: typeof(ReactiveLayout), defaultValue: TextDecorations.None, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
            ReactiveLayout layout = (ReactiveLayout)bindable;
            layout.Txt.TextDecorations = (TextDecorations)newValue;
        });
        public TextDecorations TextDecorations
        {
            get => (TextDecorations)GetValue(TextDecorationsProperty);
            set => SetValue(TextDecorationsProperty, value);
        }
        /// <summary>
        /// LineBreakMode has no hover or pressed counterpart. ManageValues never changes it, so it
        /// stays as set here in every state.
        /// </summary>
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(propertyName: "LineBreakMode", returnType: typeof(LineBreakMode), declaringType: typeof(ReactiveLayout), defaultValue: LineBreakMode.CharacterWrap, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
            ReactiveLayout layout = (ReactiveLayout)bindable;
            layout.Txt.LineBreakMode = (LineBreakMode)newValue;
        });
        public LineBreakMode LineBreakMode
        {
            get => (LineBreakMode)GetValue(LineBreakModeProperty);
            set => SetValue(LineBreakModeProperty, value);
        }
        /// <summary>
        /// Custom content replaces the image-and-text arrangement in ContentT. While ContentT holds
        /// content, SetItemsPosition returns at once, so the position and alignment properties have
        /// no effect.
        /// </summary>
        public static readonly BindableProperty CustomContentProperty = BindableProperty.Create(propertyName: "CustomContent", returnType: typeof(Xamarin.Forms.View), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
            ReactiveLayout layout = (ReactiveLayout)bindable;
            layout.ContentT.Content = (Xamarin.Forms.View)newValue;
        });
        public Xamarin.Forms.View CustomContent
        {
            get => (Xamarin.Forms.View)GetValue(CustomContentProperty);
            set => SetValue(CustomContentProperty, value);
        }
        #endregion


        #region MouseOver State
        /// <summary>
        /// Hover values have empty callbacks, so setting one changes nothing visible until
        /// ManageValues("MouseOver") runs. Until set directly, this value tracks FillingColor
        /// through the cascade in ReactiveLayout_PropertyChanged.
        /// </summary>
        public static readonly BindableProperty MouseOverFillingColorProperty = BindableProperty.Create(propertyName: "MouseOverFillingColor", returnType: typeof(Color), declaringType: typeof(ReactiveLayout), defaultValue: Color.LightGray, defaultBindingMode: BindingMode.TwoWay,
             propertyChanged: (bindable, value, newValue) =>
             {

             });
        public Color MouseOverFillingColor
        {
            get => (Color)GetValue(MouseOverFillingColorProperty);
            set => SetValue(MouseOverFillingColorProperty, value);
        }
        public static readonly BindableProperty MouseOverBorderColorProperty = BindableProperty.Create(propertyName: "MouseOverBorderColor", returnType: typeof(Color), declaringType: typeof(ReactiveLayout), defaultValue: Color.Gray, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {
          });

        /// <summary>
        /// Besides hover, this colour is the fallback that fills a null TriggeredBorderColor when
        /// BoolDataTrigger becomes true.
        /// </summary>
        public Color MouseOverBorderColor
        {
            get => (Color)GetValue(MouseOverBorderColorProperty);
            set => SetValue(MouseOverBorderColorProperty, value);
        }
        public static readonly BindableProperty MouseOverBorderWidthProperty = BindableProperty.Create(propertyName: "MouseOverBorderWidth", returnType: typeof(Thickness), declaringType: typeof(ReactiveLayout), defaultValue: new Thickness(2), defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: (bindable, value, newValue) =>
           {
           });
        /// <summary>
        /// Hover border width, applied to OuterFrame.Padding on MouseEnter. It follows BorderWidth
        /// until set on its own.
        /// </summary>
        public Thickness MouseOverBorderWidth
        {
            get => (Thickness)GetValue(MouseOverBorderWidthProperty);
            set => SetValue(MouseOverBorderWidthProperty, value);
        }

        public static readonly BindableProperty MouseOverBorderRadiusProperty = BindableProperty.Create(propertyName: "MouseOverBorderRadius", returnType: typeof(float), declaringType: typeof(ReactiveLayout), defaultValue: 7f, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {

          });
        /// <summary>
        /// Hover corner radius. It follows BorderRadius, and PressedBorderRadius follows it.
        /// </summary>
        public float MouseOverBorderRadius
        {
            get => (float)GetValue(MouseOverBorderRadiusProperty);
            set => SetValue(MouseOverBorderRadiusProperty, value);
        }
        public static readonly BindableProperty MouseOverImageProperty = BindableProperty.Create(propertyName: "MouseOverImage", returnType: typeof(ImageSource), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {

          });

        /// <summary>
        /// Hover image. When the control is disabled and DisabledImage is null, this image is shown
        /// instead.
        /// </summary>
        public ImageSource MouseOverImage
        {
            get => (ImageSource)GetValue(MouseOverImageProperty);
            set
            {
                SetValue(MouseOverImageProperty, value);
            }
        }
        public static readonly BindableProperty MouseOverImageStyleProperty = BindableProperty.Create(propertyName: "MouseOverImageStyle", returnType: typeof(Style), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {

          });
        /// <summary>
        /// Style for Img while hovering. It follows ImageStyle and feeds PressedImageStyle.
        /// </summary>
        public Style MouseOverImageStyle
        {
            get => (Style)GetValue(MouseOverImageStyleProperty);
            set
            {
                SetValue(MouseOverImageStyleProperty, value);
            }
        }

        /// <summary>
        /// Hover text. Until set directly it copies Text. If Text is never set, both stay null, so
        /// hovering shows no text.
        /// </summary>
        public static readonly BindableProperty MouseOverTextProperty = BindableProperty.Create(propertyName: "MouseOverText", returnType: typeof(string), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: (bindable, value, newValue) =>
           {

           });
        public string MouseOverText
        {
            get => (string)GetValue(MouseOverTextProperty);
            set => SetValue(MouseOverTextProperty, value);
        }
        /// <summary>
        /// Hover text colour. Its default of white matches TextColor's default, so the follow check
        /// matches at the start.
        /// </summary>
        public static readonly BindableProperty MouseOverTextColorProperty = BindableProperty.Create(propertyName: "MouseOverTextColor", returnType: typeof(Color), declaringType: typeof(ReactiveLayout), defaultValue: Color.White, defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: (bindable, value, newValue) =>
         {

         });
        public Color MouseOverTextColor
        {
            get => (Color)GetValue(MouseOverTextColorProperty);
            set => SetValue(MouseOverTextColorProperty, value);
        }
        /// <summary>
        /// Hover font family. Null defaults match FontFamily's, so it keeps following FontFamily
        /// until given a different value.
        /// </summary>
        public static readonly BindableProperty MouseOverFontFamilyProperty = BindableProperty.Create(propertyName: "MouseOverFontFamily", returnType: typeof(string), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
       });
        public string MouseOverFontFamily
        {
            get => (string)GetValue(MouseOverFontFamilyProperty);
            set => SetValue(MouseOverFontFamilyProperty, value);
        }
        public static readonly BindableProperty MouseOverFontSizeProperty = BindableProperty.Create(propertyName: "MouseOverFontSize", returnType: typeof(double), declaringType: typeof(ReactiveLayout), defaultValue: 19.0, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
       });
        public double MouseOverFontSize
        {
            get => (double)GetValue(MouseOverFontSizeProperty);
            set => SetValue(MouseOverFontSizeProperty, value);
        }
        public static readonly BindableProperty MouseOverFontAttributesProperty = BindableProperty.Create(propertyName: "MouseOverFontAttributes", returnType: typeof(FontAttributes), declaringType: typeof(ReactiveLayout), defaultValue: FontAttributes.None, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
       });
        public FontAttributes MouseOverFontAttributes
        {
            get => (FontAttributes)GetValue(MouseOverFontAttributesProperty);
            set => SetValue(MouseOverFontAttributesProperty, value);
        }
        public static readonly BindableProperty MouseOverTextDecorationsProperty = BindableProperty.Create(propertyName: "MouseOverTextDecorations", returnType: typeof(TextDecorations), declaringType: typeof(ReactiveLayout), defaultValue: TextDecorations.None, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
       });
        public TextDecorations MouseOverTextDecorations
        {
            get => (TextDecorations)GetValue(MouseOverTextDecorationsProperty);
            set => SetValue(MouseOverTextDecorationsProperty, value);
        }
        /// <summary>
        /// Set true by MouseEnter and false by MouseExit. ReactiveLayoutReleased reads it to decide
        /// whether to return to the hover look.
        /// </summary>
        public static readonly BindableProperty IsMouseOverProperty = BindableProperty.Create(propertyName: "IsMouseOver", returnType: typeof(bool), declaringType: typeof(ReactiveLayout), defaultValue: false, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
       });
        /// <summary>
        /// Same shape as EventHandler. Every raise in this type passes null as the arguments, so
        /// handlers must not read e.
        /// </summary>
        public delegate void ReactionDelegate(object sender, EventArgs e);
        /// <summary>
        /// Raised from MouseEnter after IsMouseOver is true but before the hover visuals are
        /// applied.
        /// </summary>
        public event ReactionDelegate OnMouseOver;
        public bool IsMouseOver
        {
            get => (bool)GetValue(IsMouseOverProperty);
            set => SetValue(IsMouseOverProperty, value);
        }
        public static readonly BindableProperty MouseOverCustomContentProperty = BindableProperty.Create(propertyName: "MouseOverCustomContent", returnType: typeof(Xamarin.Forms.View), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        /// <summary>
        /// Hover replacement for ContentT.Content. It follows CustomContent, so by default the same
        /// view instance is shown in every state.
        /// </summary>
        public Xamarin.Forms.View MouseOverCustomContent
        {
            get => (Xamarin.Forms.View)GetValue(MouseOverCustomContentProperty);
            set => SetValue(MouseOverCustomContentProperty, value);
        }

        #endregion

        #region Pressed State
        /// <summary>
        /// Pressed values form the last link of the chain FillingColor → MouseOverFillingColor →
        /// PressedFillingColor. Setting only FillingColor therefore also changes the pressed look.
        /// </summary>
        public static readonly BindableProperty PressedFillingColorProperty = BindableProperty.Create(propertyName: "PressedFillingColor", returnType: typeof(Color), declaringType: typeof(ReactiveLayout), defaultValue: Color.LightGray, defaultBindingMode: BindingMode.TwoWay,
             propertyChanged: (bindable, value, newValue) =>
             {

             });
        public Color PressedFillingColor
        {
            get => (Color)GetValue(PressedFillingColorProperty);
            set => SetValue(PressedFillingColorProperty, value);
        }
        /// <summary>
        /// Pressed border colour, applied by ManageValues("Pressed"). It follows
        /// MouseOverBorderColor until set directly.
        /// </summary>
        public static readonly BindableProperty PressedBorderColorProperty = BindableProperty.Create(propertyName: "PressedBorderColor", returnType: typeof(Color), declaringType: typeof(ReactiveLayout), defaultValue: Color.Gray, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {
          });

        public Color PressedBorderColor
        {
            get => (Color)GetValue(PressedBorderColorProperty);
            set => SetValue(PressedBorderColorProperty, value);
        }
        public static readonly BindableProperty PressedBorderWidthProperty = BindableProperty.Create(propertyName: "PressedBorderWidth", returnType: typeof(Thickness), declaringType: typeof(ReactiveLayout), defaultValue: new Thickness(2), defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: (bindable, value, newValue) =>
           {
           });
        public Thickness PressedBorderWidth
        {
            get => (Thickness)GetValue(PressedBorderWidthProperty);
            set => SetValue(PressedBorderWidthProperty, value);
        }

        public static readonly BindableProperty PressedBorderRadiusProperty = BindableProperty.Create(propertyName: "PressedBorderRadius", returnType: typeof(float), declaringType: typeof(ReactiveLayout), defaultValue: 7f, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {

          });
        public float PressedBorderRadius
        {
            get => (float)GetValue(PressedBorderRadiusProperty);
            set => SetValue(PressedBorderRadiusProperty, value);
        }
        public static readonly BindableProperty PressedImageProperty = BindableProperty.Create(propertyName: "PressedImage", returnType: typeof(ImageSource), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {

          });

        public ImageSource PressedImage
        {
            get => (ImageSource)GetValue(PressedImageProperty);
            set
            {
                SetValue(PressedImageProperty, value);
            }
        }
        public static readonly BindableProperty PressedImageStyleProperty = BindableProperty.Create(propertyName: "PressedImageStyle", returnType: typeof(Style), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {

          });
        public Style PressedImageStyle
        {
            get => (Style)GetValue(PressedImageStyleProperty);
            set
            {
                SetValue(PressedImageStyleProperty, value);
            }
        }

        /// <summary>
        /// Pressed text. If Text is set and no hover or pressed text is, all three states show the
        /// same string.
        /// </summary>
        public static readonly BindableProperty PressedTextProperty = BindableProperty.Create(propertyName: "PressedText", returnType: typeof(string), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: (bindable, value, newValue) =>
           {

           });
        public string PressedText
        {
            get => (string)GetValue(PressedTextProperty);
            set => SetValue(PressedTextProperty, value);
        }
        public static readonly BindableProperty PressedTextColorProperty = BindableProperty.Create(propertyName: "PressedTextColor", returnType: typeof(Color), declaringType: typeof(ReactiveLayout), defaultValue: Color.White, defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: (bindable, value, newValue) =>
         {

         });
        public Color PressedTextColor
        {
            get => (Color)GetValue(PressedTextColorProperty);
            set => SetValue(PressedTextColorProperty, value);
        }
        public static readonly BindableProperty PressedFontFamilyProperty = BindableProperty.Create(propertyName: "PressedFontFamily", returnType: typeof(string), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
       });
        public string PressedFontFamily
        {
            get => (string)GetValue(PressedFontFamilyProperty);
            set => SetValue(PressedFontFamilyProperty, value);
        }
        public static readonly BindableProperty PressedFontSizeProperty = BindableProperty.Create(propertyName: "PressedFontSize", returnType: typeof(double), declaringType: typeof(ReactiveLayout), defaultValue: 19.0, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
       });
        public double PressedFontSize
        {
            get => (double)GetValue(PressedFontSizeProperty);
            set => SetValue(PressedFontSizeProperty, value);
        }
        public static readonly BindableProperty PressedFontAttributesProperty = BindableProperty.Create(propertyName: "PressedFontAttributes", returnType: typeof(FontAttributes), declaringType: typeof(ReactiveLayout), defaultValue: FontAttributes.None, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
       });
        public FontAttributes PressedFontAttributes
        {
            get => (FontAttributes)GetValue(PressedFontAttributesProperty);
            set => SetValue(PressedFontAttributesProperty, value);
        }
        public static readonly BindableProperty PressedTextDecorationsProperty = BindableProperty.Create(propertyName: "PressedTextDecorations", returnType: typeof(TextDecorations), declaringType: typeof(ReactiveLayout), defaultValue: TextDecorations.None, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
       });
        public TextDecorations PressedTextDecorations
        {
            get => (TextDecorations)GetValue(PressedTextDecorationsProperty);
            set => SetValue(PressedTextDecorationsProperty, value);
        }
        /// <summary>
        /// Set true by ReactiveLayoutPressed and false by ReactiveLayoutReleased. Nothing in this
        /// type reads it back, so it exists for bindings and callers.
        /// </summary>
        public static readonly BindableProperty IsPressedProperty = BindableProperty.Create(propertyName: "IsPressed", returnType: typeof(bool), declaringType: typeof(ReactiveLayout), defaultValue: false, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
       });
        /// <summary>
        /// Raised from ReactiveLayoutPressed before the pressed visuals and animation are applied.
        /// </summary>
        public event ReactionDelegate Pressed;
        public bool IsPressed
        {
            get => (bool)GetValue(IsPressedProperty);
            set => SetValue(IsPressedProperty, value);
        }
        /// <summary>
        /// Pressed replacement for ContentT.Content. It follows MouseOverCustomContent until set on
        /// its own.
        /// </summary>
        public static readonly BindableProperty PressedCustomContentProperty = BindableProperty.Create(propertyName: "PressedCustomContent", returnType: typeof(Xamarin.Forms.View), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public Xamarin.Forms.View PressedCustomContent
        {
            get => (Xamarin.Forms.View)GetValue(PressedCustomContentProperty);
            set => SetValue(PressedCustomContentProperty, value);
        }

        #endregion


        #region Triggers

        /// <summary>
        /// Becomes true when the control's Style or its own Triggers collection has at least one
        /// trigger. The value is recomputed whenever either of them changes.
        /// </summary>
        public static readonly BindableProperty TriggeredProperty = BindableProperty.Create(propertyName: "Triggered", returnType: typeof(bool), declaringType: typeof(ReactiveLayout), defaultValue: false, defaultBindingMode: BindingMode.TwoWay,
      propertyChanged: (bindable, value, newValue) =>
      {
      });
        public bool Triggered
        {
            get => (bool)GetValue(TriggeredProperty);
            set => SetValue(TriggeredProperty, value);
        }

        /// <summary>
        /// Switching this flag swaps the frame colours between the Triggered colours and the normal
        /// ones. The work is done in the BoolDataTrigger case of ReactiveLayout_PropertyChanged,
        /// not in this empty callback.
        /// </summary>
        public static readonly BindableProperty BoolDataTriggerProperty = BindableProperty.Create(propertyName: "BoolDataTrigger", returnType: typeof(bool), declaringType: typeof(ReactiveLayout), defaultValue: false, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public bool BoolDataTrigger
        {
            get => (bool)GetValue(BoolDataTriggerProperty);
            set => SetValue(BoolDataTriggerProperty, value);
        }

        /// <summary>
        /// Declared alongside BoolDataTrigger, but nothing in this type raises it.
        /// </summary>
        public event ReactionDelegate BoolDataTriggered;

        /// <summary>
        /// Nullable so that null can mean "use MouseOverFillingColor". The fallback is written into
        /// this property the first time BoolDataTrigger turns true.
        /// </summary>
        public static readonly BindableProperty TriggeredFillingColorProperty = BindableProperty.Create(propertyName: "TriggeredFillingColor", returnType: typeof(Color?), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
            });
        public Color? TriggeredFillingColor
        {
            get => (Color?)GetValue(TriggeredFillingColorProperty);
            set => SetValue(TriggeredFillingColorProperty, value);
        }
        public static readonly BindableProperty TriggeredBorderColorProperty = BindableProperty.Create(propertyName: "TriggeredBorderColor", returnType: typeof(Color?), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
           propertyChanged: (bindable, value, newValue) =>
          {
          });

        public Color? TriggeredBorderColor
        {
            get => (Color?)GetValue(TriggeredBorderColorProperty);
            set => SetValue(TriggeredBorderColorProperty, value);
        }

        #endregion


        #region Layout

        /// <summary>
        /// Where Img sits relative to Txt. The order of the enum values decides which element
        /// SetItemsPosition adds to ItemsStack first.
        /// </summary>
        public enum PositionEnum
        {
            Left = 0,
            Top,
            Right,
            Bottom
        }
        /// <summary>
        /// The string key passed here must match a case label in SetItemsPosition. An unknown key
        /// falls through to the default case and does nothing.
        /// </summary>
        public static readonly BindableProperty ImagePositionProperty = BindableProperty.Create(propertyName: "ImagePosition", returnType: typeof(PositionEnum), declaringType: typeof(ReactiveLayout), defaultValue: PositionEnum.Left, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
           ((ReactiveLayout)bindable).SetItemsPosition("ImagePosition");
       });
        public PositionEnum ImagePosition
        {
            get => (PositionEnum)GetValue(ImagePositionProperty);
            set => SetValue(ImagePositionProperty, value);
        }

        /// <summary>
        /// Maps one-to-one onto LayoutOptions.Start, Center and End for ItemsStack in
        /// SetItemsPosition.
        /// </summary>
        public enum AligmentEnum
        {
            Start = 0,
            Center,
            End
        }

        /// <summary>
        /// The key is "HorizontalAligment", not the property name. SetItemsPosition switches on
        /// that exact string.
        /// </summary>
        public static readonly BindableProperty HorizontalItemsAligmentProperty = BindableProperty.Create(propertyName: "HorizontalItemsAligment", returnType: typeof(AligmentEnum), declaringType: typeof(ReactiveLayout), defaultValue: AligmentEnum.Center, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
           ((ReactiveLayout)bindable).SetItemsPosition("HorizontalAligment");
       });
        public AligmentEnum HorizontalItemsAligment
        {
            get => (AligmentEnum)GetValue(HorizontalItemsAligmentProperty);
            set => SetValue(HorizontalItemsAligmentProperty, value);
        }

        /// <summary>
        /// Vertical placement of ItemsStack inside its container. The "VerticalAligment" key
        /// selects the matching case in SetItemsPosition.
        /// </summary>
        public static readonly BindableProperty VerticalItemsAligmentProperty = BindableProperty.Create(propertyName: "VerticalItemsAligment", returnType: typeof(AligmentEnum), declaringType: typeof(ReactiveLayout), defaultValue: AligmentEnum.Center, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
           ((ReactiveLayout)bindable).SetItemsPosition("VerticalAligment");
       });
        public AligmentEnum VerticalItemsAligment
        {
            get => (AligmentEnum)GetValue(VerticalItemsAligmentProperty);
            set => SetValue(VerticalItemsAligmentProperty, value);
        }
        /// <summary>
        /// Gap between Img and Txt inside ItemsStack. With the default 8.0 and a Left image, there
        /// are 8 units between the image's right edge and the text.
        /// </summary>
        public static readonly BindableProperty ItemsSpacingProperty = BindableProperty.Create(propertyName: "ItemsSpacing", returnType: typeof(double), declaringType: typeof(ReactiveLayout), defaultValue: 8.0, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
            ((ReactiveLayout)bindable).ItemsStack.Spacing = (double)newValue;
        });
        public double ItemsSpacing
        {
            get => (double)GetValue(ItemsSpacingProperty);
            set => SetValue(ItemsSpacingProperty, value);
        }
        /// <summary>
        /// Padding set through this property goes to ContentGrid, not to the base layout's own
        /// Padding, so it spaces the content inside the frames.
        /// </summary>
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(propertyName: "Padding", returnType: typeof(Thickness), declaringType: typeof(ReactiveLayout), defaultValue: new Thickness(0), defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {
              ReactiveLayout layout = (ReactiveLayout)bindable;
              layout.ContentGrid.Padding = (Thickness)newValue;
          });
        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        #endregion


        #region Gestures
        /// <summary>
        /// The modes are exclusive rather than combinable flags. All turns on tap, double tap and
        /// swipe together.
        /// </summary>
        public enum EnableGesturesEnum
        {
            None = 0,
            Tap,
            DoubleTap,
            Swipe,
            All
        }
        /// <summary>
        /// The callback rebuilds the control's GestureRecognizers for the chosen mode. Each case
        /// removes the recognizers it does not want and adds the ones it wants, so the result
        /// depends only on the new value.
        /// </summary>
        public static readonly BindableProperty EnableGesturesProperty = BindableProperty.Create(propertyName: "EnableGestures", returnType: typeof(EnableGesturesEnum), declaringType: typeof(ReactiveLayout), defaultValue: EnableGesturesEnum.All, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
            ReactiveLayout layout = (ReactiveLayout)bindable;
            // Removing TapGesture first, when a recognizer with StyleId "TapGesture" is present,
            // is what the unguarded Add in the Tap and All cases relies on to avoid adding it
            // twice.
            if (layout.GestureRecognizers.Any(a => ((GestureRecognizer)a).StyleId == "TapGesture"))
                layout.GestureRecognizers.Remove(layout.TapGesture);

            // Reads the value back through the property, which already holds the new value when
            // the callback runs. The double-tap and swipe adds are guarded with Contains so that
            // repeated calls leave one of each.
            switch (layout.EnableGestures)
            {
                case EnableGesturesEnum.None:
                    layout.GestureRecognizers.Remove(layout.TapGesture);
                    layout.GestureRecognizers.Remove(layout.DoubleTapGesture);
                    layout.GestureRecognizers.Remove(layout.SwipeGesture);
                    break;
                case EnableGesturesEnum.Tap:
                    layout.GestureRecognizers.Add(layout.TapGesture);
                    layout.GestureRecognizers.Remove(layout.DoubleTapGesture);
                    layout.GestureRecognizers.Remove(layout.SwipeGesture);
                    break;
                case EnableGesturesEnum.DoubleTap:
                    layout.GestureRecognizers.Remove(layout.TapGesture);
                    if (!layout.GestureRecognizers.Contains(layout.DoubleTapGesture))
                        layout.GestureRecognizers.Add(layout.DoubleTapGesture);
                    layout.GestureRecognizers.Remove(layout.SwipeGesture);
                    break;
                case EnableGesturesEnum.Swipe:
                    layout.GestureRecognizers.Remove(layout.TapGesture);
                    layout.GestureRecognizers.Remove(layout.DoubleTapGesture);
                    if (!layout.GestureRecognizers.Contains(layout.SwipeGesture))
                        layout.GestureRecognizers.Add(layout.SwipeGesture);
                    break;
                // Enables all three recognizers. Example: switching from Swipe to All leaves
                // SwipeGesture where it was and adds TapGesture and DoubleTapGesture.
                case EnableGesturesEnum.All:
                    layout.GestureRecognizers.Add(layout.TapGesture);
                    if (!layout.GestureRecognizers.Contains(layout.DoubleTapGesture))
                        layout.GestureRecognizers.Add(layout.DoubleTapGesture);
                    if (!layout.GestureRecognizers.Contains(layout.SwipeGesture))
                        layout.GestureRecognizers.Add(layout.SwipeGesture);
                    break;
                default:
                    break;
            }
        });
        public EnableGesturesEnum EnableGestures
        {
            get => (EnableGesturesEnum)GetValue(EnableGesturesProperty);
            set => SetValue(EnableGesturesProperty, value);
        }
        /// <summary>
        /// EnableTap edits the same GestureRecognizers collection as EnableGestures, so whichever
        /// of the two is set last decides whether tap and double tap are present.
        /// </summary>
        public static readonly BindableProperty EnableTapProperty = BindableProperty.Create(propertyName: "EnableTap", returnType: typeof(bool), declaringType: typeof(ReactiveLayout), defaultValue: true, defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: (bindable, value, newValue) =>
         {
             ReactiveLayout layout = (ReactiveLayout)bindable;
             bool executed = false;
             // The two branches cannot both run, because EnableTap is either false or true.
             // Turning it off removes both tap recognizers at once.
             if (layout.EnableTap == false && executed == false)
             {
                 layout.GestureRecognizers.Remove(layout.TapGesture);
                 layout.GestureRecognizers.Remove(layout.DoubleTapGesture);
                 executed = true;
             }
             // Each recognizer is added only when missing, so setting true twice leaves one of
             // each.
             if (layout.EnableTap == true && executed == false)
             {
                 if (!layout.GestureRecognizers.Contains(layout.TapGesture))
                     layout.GestureRecognizers.Add(layout.TapGesture);
                 if (!layout.GestureRecognizers.Contains(layout.DoubleTapGesture))
                     layout.GestureRecognizers.Add(layout.DoubleTapGesture);
                 executed = false;
             }
         });
        public bool EnableTap
        {
            get => (bool)GetValue(EnableTapProperty);
            set => SetValue(EnableTapProperty, value);
        }

        /// <summary>
        /// When false, Animate returns without scaling. The state visuals from ManageValues still
        /// change as usual.
        /// </summary>
        public static readonly BindableProperty EnableAnimationProperty = BindableProperty.Create(propertyName: "EnableAnimation", returnType: typeof(bool), declaringType: typeof(ReactiveLayout), defaultValue: true, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {
          });
        public bool EnableAnimation
        {
            get => (bool)GetValue(EnableAnimationProperty);
            set => SetValue(EnableAnimationProperty, value);
        }

        /// <summary>
        /// Scale factor used on press. The default 0.98 shrinks the control to 98% of its size, and
        /// release scales it back to 1.
        /// </summary>
        public static readonly BindableProperty AnimationValueProperty = BindableProperty.Create(propertyName: "AnimationValue", returnType: typeof(double), declaringType: typeof(ReactiveLayout), defaultValue: 0.98, defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: (bindable, value, newValue) =>
         {
         });
        public double AnimationValue
        {
            get => (double)GetValue(AnimationValueProperty);
            set => SetValue(AnimationValueProperty, value);
        }

        /// <summary>
        /// Duration in milliseconds of the release animation only. The press animation always takes
        /// 100 ms regardless of this value.
        /// </summary>
        public static readonly BindableProperty AnimationSpeedProperty = BindableProperty.Create(propertyName: "AnimationSpeed", returnType: typeof(uint), declaringType: typeof(ReactiveLayout), defaultValue: 250u, defaultBindingMode: BindingMode.TwoWay,
          propertyChanged: (bindable, value, newValue) =>
          {
          });
        public uint AnimationSpeed
        {
            get => (uint)GetValue(AnimationSpeedProperty);
            set => SetValue(AnimationSpeedProperty, value);
        }

        /// <summary>
        /// One easing function serves both the press and the release scaling.
        /// </summary>
        public static readonly BindableProperty AnimationEasingProperty = BindableProperty.Create(propertyName: "AnimationEasing", returnType: typeof(Easing), declaringType: typeof(ReactiveLayout), defaultValue: Easing.BounceIn, defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: (bindable, value, newValue) =>
         {
         });
        public Easing AnimationEasing
        {
            get => (Easing)GetValue(AnimationEasingProperty);
            set => SetValue(AnimationEasingProperty, value);

        }

        /// <summary>
        /// Swiped is declared with this delegate, but SwipedGR raises it with null, so the swipe
        /// direction is not passed on.
        /// </summary>
        public delegate void SwipedDelegate(object sender, SwipedEventArgs e);

        /// <summary>
        /// Tapped, DoubleTapped and Swiped are raised by the gesture handlers below. RightTapped,
        /// Holding and Released are raised only when callers invoke the matching public methods.
        /// </summary>
        public event ReactionDelegate Tapped;
        public event ReactionDelegate DoubleTapped;
        public event ReactionDelegate RightTapped;
        public event ReactionDelegate Holding;
        public event ReactionDelegate Released;
        public event SwipedDelegate Swiped;

        /// <summary>
        /// Executed with TapCommandParameter on every tap, after the Tapped event. CanExecute is
        /// not consulted.
        /// </summary>
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(propertyName: "TapCommand", returnType: typeof(System.Windows.Input.ICommand), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public System.Windows.Input.ICommand TapCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        public static readonly BindableProperty TapCommandParameterProperty = BindableProperty.Create(propertyName: "TapCommandParameter", returnType: typeof(object), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public object TapCommandParameter
        {
            get => GetValue(TapCommandParameterProperty);
            set => SetValue(TapCommandParameterProperty, value);
        }

        /// <summary>
        /// Extra commands run after TapCommand, in list order. The constructor gives each instance
        /// its own collection, so items can be added without creating one first.
        /// </summary>
        public static readonly BindableProperty TapCommandsListProperty = BindableProperty.Create(propertyName: "TapCommandsList", returnType: typeof(System.Collections.ObjectModel.ObservableCollection<NewCommand>), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public System.Collections.ObjectModel.ObservableCollection<NewCommand> TapCommandsList
        {
            get => (System.Collections.ObjectModel.ObservableCollection<NewCommand>)GetValue(TapCommandsListProperty);
            set => SetValue(TapCommandsListProperty, value);
        }

        public static readonly BindableProperty DoubleTapCommandProperty = BindableProperty.Create(propertyName: "DoubleTapCommand", returnType: typeof(System.Windows.Input.ICommand), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public System.Windows.Input.ICommand DoubleTapCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(DoubleTapCommandProperty);
            set => SetValue(DoubleTapCommandProperty, value);
        }

        public static readonly BindableProperty DoubleTapCommandParameterProperty = BindableProperty.Create(propertyName: "DoubleTapCommandParameter", returnType: typeof(object), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public object DoubleTapCommandParameter
        {
            get => GetValue(DoubleTapCommandParameterProperty);
            set => SetValue(DoubleTapCommandParameterProperty, value);
        }
        public static readonly BindableProperty DoubleTapCommandsListProperty = BindableProperty.Create(propertyName: "DoubleTapCommandsList", returnType: typeof(System.Collections.ObjectModel.ObservableCollection<NewCommand>), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public System.Collections.ObjectModel.ObservableCollection<NewCommand> DoubleTapCommandsList
        {
            get => (System.Collections.ObjectModel.ObservableCollection<NewCommand>)GetValue(DoubleTapCommandsListProperty);
            set => SetValue(DoubleTapCommandsListProperty, value);
        }

        /// <summary>
        /// Run only from ReactiveLayoutRightTapped. No recognizer in this type calls that method.
        /// </summary>
        public static readonly BindableProperty RightTapCommandProperty = BindableProperty.Create(propertyName: "RightTapCommand", returnType: typeof(System.Windows.Input.ICommand), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public System.Windows.Input.ICommand RightTapCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(RightTapCommandProperty);
            set => SetValue(RightTapCommandProperty, value);
        }
        public static readonly BindableProperty RightTapCommandParameterProperty = BindableProperty.Create(propertyName: "RightTapCommandParameter", returnType: typeof(object), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public object RightTapCommandParameter
        {
            get => GetValue(RightTapCommandParameterProperty);
            set => SetValue(RightTapCommandParameterProperty, value);
        }
        public static readonly BindableProperty RightTapCommandsListProperty = BindableProperty.Create(propertyName: "RightTapCommandsList", returnType: typeof(System.Collections.ObjectModel.ObservableCollection<NewCommand>), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public System.Collections.ObjectModel.ObservableCollection<NewCommand> RightTapCommandsList
        {
            get => (System.Collections.ObjectModel.ObservableCollection<NewCommand>)GetValue(RightTapCommandsListProperty);
            set => SetValue(RightTapCommandsListProperty, value);
        }

        public static readonly BindableProperty SwipeCommandProperty = BindableProperty.Create(propertyName: "SwipeCommand", returnType: typeof(System.Windows.Input.ICommand), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public System.Windows.Input.ICommand SwipeCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(SwipeCommandProperty);
            set => SetValue(SwipeCommandProperty, value);
        }
        public static readonly BindableProperty SwipeCommandParameterProperty = BindableProperty.Create(propertyName: "SwipeCommandParameter", returnType: typeof(object), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public object SwipeCommandParameter
        {
            get => GetValue(SwipeCommandParameterProperty);
            set => SetValue(SwipeCommandParameterProperty, value);
        }
        public static readonly BindableProperty SwipeCommandsListProperty = BindableProperty.Create(propertyName: "SwipeCommandsList", returnType: typeof(System.Collections.ObjectModel.ObservableCollection<NewCommand>), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public System.Collections.ObjectModel.ObservableCollection<NewCommand> SwipeCommandsList
        {
            get => (System.Collections.ObjectModel.ObservableCollection<NewCommand>)GetValue(SwipeCommandsListProperty);
            set => SetValue(SwipeCommandsListProperty, value);
        }

        /// <summary>
        /// Run only from ReactiveLayoutHolding, after the Holding event and before
        /// HoldCommandsList.
        /// </summary>
        public static readonly BindableProperty HoldCommandProperty = BindableProperty.Create(propertyName: "HoldCommand", returnType: typeof(System.Windows.Input.ICommand), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
       });
        public System.Windows.Input.ICommand HoldCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(HoldCommandProperty);
            set => SetValue(HoldCommandProperty, value);
        }
        public static readonly BindableProperty HoldCommandParameterProperty = BindableProperty.Create(propertyName: "HoldCommandParameter", returnType: typeof(object), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public object HoldCommandParameter
        {
            get => GetValue(HoldCommandParameterProperty);
            set => SetValue(HoldCommandParameterProperty, value);
        }
        public static readonly BindableProperty HoldCommandsListProperty = BindableProperty.Create(propertyName: "HoldCommandsList", returnType: typeof(System.Collections.ObjectModel.ObservableCollection<NewCommand>), declaringType: typeof(ReactiveLayout), defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });
        public System.Collections.ObjectModel.ObservableCollection<NewCommand> HoldCommandsList
        {
            get => (System.Collections.ObjectModel.ObservableCollection<NewCommand>)GetValue(HoldCommandsListProperty);
            set => SetValue(HoldCommandsListProperty, value);
        }

        #endregion


        #region Current

        /// <summary>
        /// Read-only mirror of the fill colour on screen. Its default is taken from FillingColor's
        /// default so that both agree before anything is set. ManageValues and the FillingColor
        /// callback are the only writers.
        /// </summary>
        public static readonly BindableProperty CurrentFillingColorProperty = BindableProperty.Create(propertyName: "CurrentFillingColor", returnType: typeof(Color), declaringType: typeof(ReactiveLayout), defaultValue: (Color)FillingColorProperty.DefaultValue, defaultBindingMode: BindingMode.TwoWay,
       propertyChanged: (bindable, value, newValue) =>
       {
       });
        public Color CurrentFillingColor
        {
            get => (Color)GetValue(CurrentFillingColorProperty);
            private set => SetValue(CurrentFillingColorProperty, value);
        }
        /// <summary>
        /// Mirrors OuterFrame's background. It changes on hover, press and restore, but not when
        /// BoolDataTrigger recolours the frames.
        /// </summary>
        public static readonly BindableProperty CurrentBorderColorProperty = BindableProperty.Create(propertyName: "CurrentBorderColor", returnType: typeof(Color), declaringType: typeof(ReactiveLayout), defaultValue: (Color)BorderColorProperty.DefaultValue, defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: (bindable, value, newValue) =>
         {
         });

        public Color CurrentBorderColor
        {
            get => (Color)GetValue(CurrentBorderColorProperty);
            private set => SetValue(CurrentBorderColorProperty, value);
        }

        /// <summary>
        /// Mirrors Txt.Text. While hovering, it reports MouseOverText rather than Text.
        /// </summary>
        public static readonly BindableProperty CurrentTextProperty = BindableProperty.Create(propertyName: "CurrentText", returnType: typeof(string), declaringType: typeof(ReactiveLayout), defaultValue: (string)TextProperty.DefaultValue, defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, value, newValue) =>
        {
        });

        public string CurrentText
        {
            get => (string)GetValue(CurrentTextProperty);
            private set => SetValue(CurrentTextProperty, value);
        }
        public static readonly BindableProperty CurrentTextColorProperty = BindableProperty.Create(propertyName: "CurrentTextColor", returnType: typeof(Color), declaringType: typeof(ReactiveLayout), defaultValue: (Color)TextColorProperty.DefaultValue, defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: (bindable, value, newValue) =>
         {
         });

        public Color CurrentTextColor
        {
            get => (Color)GetValue(CurrentTextColorProperty);
            private set => SetValue(CurrentTextColorProperty, value);
        }
        /// <summary>
        /// Mirrors Img.Source. It is not updated when the IsEnabled case swaps in DisabledImage.
        /// </summary>
        public static readonly BindableProperty CurrentImageProperty = BindableProperty.Create(propertyName: "CurrentImage", returnType: typeof(ImageSource), declaringType: typeof(ReactiveLayout), defaultValue: (ImageSource)ImageProperty.DefaultValue, defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: (bindable, value, newValue) =>
         {
         });

        public ImageSource CurrentImage
        {
            get => (ImageSource)GetValue(CurrentImageProperty);
            private set => SetValue(CurrentImageProperty, value);
        }


        #endregion



        /// <summary>
        /// Sets up the control in a fixed order: build the named elements, subscribe to property
        /// changes, create the command lists, copy the defaults onto the elements, then lay out the
        /// image and text.
        /// </summary>
        public ReactiveLayout()
        {
            // Must run first, since every later line and every property callback writes to the
            // named elements it creates.
            InitializeComponent();

            //Properties Changes
            this.PropertyChanged += ReactiveLayout_PropertyChanged;

            //Commands Lists
            TapCommandsList = TapCommandsList ?? new System.Collections.ObjectModel.ObservableCollection<NewCommand>();
            // Like TapCommandsList just above, each list starts null because its default is null,
            // so ?? always creates a separate ObservableCollection per instance. Assigning it
            // raises PropertyChanged, but no case in the handler reacts to these names.
            DoubleTapCommandsList = DoubleTapCommandsList ?? new System.Collections.ObjectModel.ObservableCollection<NewCommand>();
            RightTapCommandsList = RightTapCommandsList ?? new System.Collections.ObjectModel.ObservableCollection<NewCommand>();
            SwipeCommandsList = SwipeCommandsList ?? new System.Collections.ObjectModel.ObservableCollection<NewCommand>();
            HoldCommandsList = HoldCommandsList ?? new System.Collections.ObjectModel.ObservableCollection<NewCommand>();

            //Properties to pass their value to all states
            InnerFrame.BackgroundColor = FillingColor;
            // Together with the InnerFrame line above, this block pushes the current values onto
            // the elements, since default values never reach the property-changed callbacks. Text,
            // Image and ImageStyle default to null and are not copied.
            OuterFrame.BackgroundColor = BorderColor;
            OuterFrame.Padding = BorderWidth;
            OuterFrame.CornerRadius = BorderRadius;
            Txt.TextColor = TextColor;
            Txt.FontSize = FontSize;
            Txt.FontFamily = FontFamily;
            Txt.FontAttributes = FontAttributes;
            Txt.TextDecorations = TextDecorations;
            ItemsStack.Spacing = ItemsSpacing;
            ContentGrid.Padding = Padding;

            // Runs all three layout steps so the default Left image position and centred alignment
            // are applied. Each call returns at once if ContentT already holds custom content.
            SetItemsPosition("ImagePosition");
            SetItemsPosition("HorizontalAligment");
            SetItemsPosition("VerticalAligment");
        }

        /// <summary>
        /// Keeps the hover and pressed values following the normal ones. For each property, a
        /// starting field records the value last copied down. A state value that still equals its
        /// starting field has not been set separately, so it is overwritten; a different value is
        /// left alone. Writing a hover value raises this handler again, which carries the change on
        /// to the pressed value.
        /// </summary>
        public void ReactiveLayout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Example with the LightGray defaults: setting FillingColor to Blue finds
                // MouseOverFillingColor equal to startingMouseOverFillingColor, so both become
                // Blue. That raises "MouseOverFillingColor", and PressedFillingColor becomes Blue
                // the same way. If MouseOverFillingColor had been set to Red first, it no longer
                // matches and keeps Red.
                case "FillingColor":
                    if (MouseOverFillingColor == startingMouseOverFillingColor)
                    {
                        startingMouseOverFillingColor = FillingColor;
                        MouseOverFillingColor = startingMouseOverFillingColor;
                    }
                    break;
                // This runs for cascaded and for direct changes alike. A directly set hover colour
                // therefore also becomes the pressed colour while PressedFillingColor is still
                // following.
                case "MouseOverFillingColor":
                    if (PressedFillingColor == startingPressedFillingColor)
                    {
                        startingPressedFillingColor = MouseOverFillingColor;
                        PressedFillingColor = startingPressedFillingColor;
                    }
                    break;
                case "BorderColor":
                    if (MouseOverBorderColor == startingMouseOverBorderColor)
                    {
                        startingMouseOverBorderColor = BorderColor;
                        MouseOverBorderColor = startingMouseOverBorderColor;
                    }
                    break;
                case "MouseOverBorderColor":
                    if (PressedBorderColor == startingPressedBorderColor)
                    {
                        startingPressedBorderColor = MouseOverBorderColor;
                        PressedBorderColor = startingPressedBorderColor;
                    }
                    break;
                // Thickness equality compares all four sides. A hover width that differs on any
                // one side counts as set separately and stops following.
                case "BorderWidth":
                    if (MouseOverBorderWidth == startingMouseOverBorderWidth)
                    {
                        startingMouseOverBorderWidth = BorderWidth;
                        MouseOverBorderWidth = startingMouseOverBorderWidth;
                    }
                    break;
                case "MouseOverBorderWidth":
                    if (PressedBorderWidth == startingPressedBorderWidth)
                    {
                        startingPressedBorderWidth = MouseOverBorderWidth;
                        PressedBorderWidth = startingPressedBorderWidth;
                    }
                    break;
                // Float equality is exact. A hover radius set to the same number as the tracked
                // value is treated as still following and will be overwritten.
                case "BorderRadius":
                    if (MouseOverBorderRadius == startingMouseOverBorderRadius)
                    {
                        startingMouseOverBorderRadius = BorderRadius;
                        MouseOverBorderRadius = startingMouseOverBorderRadius;
                    }
                    break;
                case "MouseOverBorderRadius":
                    if (PressedBorderRadius == startingPressedBorderRadius)
                    {
                        startingPressedBorderRadius = MouseOverBorderRadius;
                        PressedBorderRadius = startingPressedBorderRadius;
                    }
                    break;
                // With both images null at the start, the first Image assignment flows into
                // MouseOverImage and then PressedImage.
                case "Image":
                    if (MouseOverImage == startingMouseOverImage)
                    {
                        startingMouseOverImage = Image;
                        MouseOverImage = startingMouseOverImage;

                    }
                    break;
                case "MouseOverImage":
                    if (PressedImage == startingPressedImage)
                    {
                        startingPressedImage = MouseOverImage;
                        PressedImage = startingPressedImage;
                    }
                    break;
                case "ImageStyle":
                    if (MouseOverImageStyle == startingMouseOverImageStyle)
                    {
                        startingMouseOverImageStyle = ImageStyle;
                        MouseOverImageStyle = startingMouseOverImageStyle;

                    }
                    break;
                case "MouseOverImageStyle":
                    if (PressedImageStyle == startingPressedImageStyle)
                    {
                        startingPressedImageStyle = MouseOverImageStyle;
                        PressedImageStyle = startingPressedImageStyle;
                    }
                    break;
                // Strings compare by value. Example: Text = "OK" with nothing else set makes
                // MouseOverText and PressedText "OK". A later Text = "Go" updates both, because
                // they still equal their starting values.
                case "Text":
                    if (MouseOverText == startingMouseOverText)
                    {
                        startingMouseOverText = Text;
                        MouseOverText = startingMouseOverText;

                    }
                    break;
                case "MouseOverText":
                    if (PressedText == startingPressedText)
                    {
                        startingPressedText = MouseOverText;
                        PressedText = startingPressedText;
                    }
                    break;
                case "TextColor":
                    if (MouseOverTextColor == startingMouseOverTextColor)
                    {
                        startingMouseOverTextColor = TextColor;
                        MouseOverTextColor = startingMouseOverTextColor;

                    }
                    break;
                case "MouseOverTextColor":
                    if (PressedTextColor == startingPressedTextColor)
                    {
                        startingPressedTextColor = MouseOverTextColor;
                        PressedTextColor = startingPressedTextColor;
                    }
                    break;
                // Font sizes start at 19.0 in all three states, so the first FontSize change is
                // always copied down unless a hover size was set earlier.
                case "FontSize":
                    if (MouseOverFontSize == startingMouseOverFontSize)
                    {
                        startingMouseOverFontSize = FontSize;
                        MouseOverFontSize = startingMouseOverFontSize;
                    }
                    break;
                case "MouseOverFontSize":
                    if (PressedFontSize == startingPressedFontSize)
                    {
                        startingPressedFontSize = MouseOverFontSize;
                        PressedFontSize = startingPressedFontSize;
                    }
                    break;
                case "FontFamily":
                    if (MouseOverFontFamily == startingMouseOverFontFamily)
                    {
                        startingMouseOverFontFamily = FontFamily;
                        MouseOverFontFamily = startingMouseOverFontFamily;

                    }
                    break;
                case "MouseOverFontFamily":
                    if (PressedFontFamily == startingPressedFontFamily)
                    {
                        startingPressedFontFamily = MouseOverFontFamily;
                        PressedFontFamily = startingPressedFontFamily;
                    }
                    break;
                case "FontAttributes":
                    if (MouseOverFontAttributes == startingMouseOverFontAttributes)
                    {
                        startingMouseOverFontAttributes = FontAttributes;
                        MouseOverFontAttributes = startingMouseOverFontAttributes;

                    }
                    break;
                case "MouseOverFontAttributes":
                    if (PressedFontAttributes == startingPressedFontAttributes)
                    {
                        startingPressedFontAttributes = MouseOverFontAttributes;
                        PressedFontAttributes = startingPressedFontAttributes;
                    }
                    break;
                case "TextDecorations":
                    if (MouseOverTextDecorations == startingMouseOverTextDecorations)
                    {
                        startingMouseOverTextDecorations = TextDecorations;
                        MouseOverTextDecorations = startingMouseOverTextDecorations;

                    }
                    break;
                case "MouseOverTextDecorations":
                    if (PressedTextDecorations == startingPressedTextDecorations)
                    {
                        startingPressedTextDecorations = MouseOverTextDecorations;
                        PressedTextDecorations = startingPressedTextDecorations;
                    }
                    break;
                // When it cascades, the same view instance becomes the hover and pressed content,
                // and ManageValues just reassigns that one view to ContentT.
                case "CustomContent":
                    if (MouseOverCustomContent == startingMouseOverCustomContent)
                    {
                        startingMouseOverCustomContent = CustomContent;
                        MouseOverCustomContent = startingMouseOverCustomContent;

                    }
                    break;
                case "MouseOverCustomContent":
                    if (PressedCustomContent == startingPressedCustomContent)
                    {
                        startingPressedCustomContent = MouseOverCustomContent;
                        PressedCustomContent = startingPressedCustomContent;
                    }
                    break;

                // A Style cleared to null raises this case too, so the check stops the Triggers
                // access from running on a null Style. Triggered then keeps its previous value.
                case "Style":
                    if (Style != null) //To avoid "Expected type Style, but got null" error
                        Triggered = Style.Triggers.ToList().Any();
                    break;
                // Recomputed from the control's own Triggers collection whenever that property is
                // reported as changed.
                case "Triggers":
                    Triggered = Triggers.ToList().Any();
                    break;

                case "BoolDataTrigger":

                    // The true branch paints both frames with the triggered colours. The false
                    // branch restores the normal colours, not the hover ones, even if the pointer
                    // is over the control.
                    if (BoolDataTrigger == true)
                    { //deal with null values
                        // A null triggered colour is replaced by the current hover colour and
                        // stored. After that the property is no longer null, so later changes to
                        // the hover colour do not reach it.
                        if (TriggeredFillingColor == null)
                            TriggeredFillingColor = MouseOverFillingColor;
                        if (TriggeredBorderColor == null)
                            TriggeredBorderColor = MouseOverBorderColor;

                        // The casts cannot fail here, because both nullable colours were filled
                        // just above.
                        InnerFrame.BackgroundColor = (Color)TriggeredFillingColor;
                        OuterFrame.BackgroundColor = (Color)TriggeredBorderColor;
                    }
                    else
                    {
                        InnerFrame.BackgroundColor = FillingColor;
                        OuterFrame.BackgroundColor = BorderColor;
                    }
                    break;
                // Acts only when the control becomes disabled. Re-enabling leaves Img.Source as
                // this case set it until a state change or Image update writes it again.
                case "IsEnabled":
                    if (IsEnabled == false)
                    {
                        if (DisabledImage != null)
                        {
                            Img.Source = DisabledImage;
                        }
                        else
                        {
                            // With no DisabledImage, the hover image marks the disabled state. If
                            // that is null too, Img keeps its current source.
                            if (MouseOverImage != null)
                                Img.Source = MouseOverImage;
                        }
                    }
                    break;
            }
        }



        //Touch functions
        public void MouseEnter()
        {
            IsMouseOver = true;
            OnMouseOver?.Invoke(this, null);
            // "Save" only reads the normal properties, and "MouseOver" then overwrites the
            // elements with the hover set and updates the Current mirrors.
            ManageValues("Save");
            ManageValues("MouseOver");
        }
        /// <summary>
        /// Leaves the hover state by writing back the values snapshotted in MouseEnter. The release
        /// animation also undoes any press scaling still in effect.
        /// </summary>
        public void MouseExit()
        {
            IsMouseOver = false;
            // Restore needs an earlier "Save". Without one, the Normal fields still hold their
            // type defaults.
            ManageValues("Restore");
            Animate("Released");
        }

        /// <summary>
        /// Applies the pressed look and starts the shrink animation. The Pressed event fires before
        /// the visuals change, so handlers still see the previous Current values.
        /// </summary>
        public void ReactiveLayoutPressed()
        {
            IsPressed = true;
            Pressed?.Invoke(this, null);
            // The pressed set replaces whatever is shown, including the hover look, which is why
            // release reapplies hover.
            ManageValues("Pressed");
            Animate("Pressed");
        }
        /// <summary>
        /// Ends a press. While the pointer is still over the control, the hover look is reapplied.
        /// The Released event fires last, after the visuals and the start of the animation.
        /// </summary>
        public void ReactiveLayoutReleased()
        {
            IsPressed = false;
            if (IsMouseOver)
                ManageValues("MouseOver");
            // Animate is async void, so this call returns at its first await and Released is
            // raised while the scaling is still running.
            Animate("Released");
            Released?.Invoke(this, null);
        }


        /// <summary>
        /// Right-tap actions run in a fixed order: event first, then the single command, then the
        /// list, each independent of the others.
        /// </summary>
        public void ReactiveLayoutRightTapped()
        {
            RightTapped?.Invoke(this, null);
            RightTapCommand?.Execute(RightTapCommandParameter);
            ExecuteCommands(RightTapCommandsList);
        }
        /// <summary>
        /// Same order as the other gestures: Holding event, HoldCommand with its parameter, then
        /// HoldCommandsList.
        /// </summary>
        public void ReactiveLayoutHolding()
        {
            Holding?.Invoke(this, null);
            HoldCommand?.Execute(HoldCommandParameter);
            ExecuteCommands(HoldCommandsList);

        }

        /// <summary>
        /// Has the signature of a gesture recognizer handler. It ignores its arguments and raises
        /// Tapped with this control as sender and null arguments.
        /// </summary>
        private void TappedGR(object sender, EventArgs e)
        {
            Tapped?.Invoke(this, null);
            TapCommand?.Execute(TapCommandParameter);
            ExecuteCommands(TapCommandsList);

        }
        /// <summary>
        /// Double-tap counterpart of TappedGR. Enabling both Tap and DoubleTap means a double tap
        /// may also fire single taps, depending on the recognizers.
        /// </summary>
        private void DoubleTappedGR(object sender, EventArgs e)
        {
            DoubleTapped?.Invoke(this, null);
            DoubleTapCommand?.Execute(DoubleTapCommandParameter);
            ExecuteCommands(DoubleTapCommandsList);
        }
        /// <summary>
        /// The SwipedEventArgs received here are not forwarded: Swiped is raised with null, and the
        /// command gets SwipeCommandParameter.
        /// </summary>
        private void SwipedGR(object sender, SwipedEventArgs e)
        {
            Swiped?.Invoke(this, null);
            SwipeCommand?.Execute(SwipeCommandParameter);
            ExecuteCommands(SwipeCommandsList);
        }

        /// <summary>
        /// Runs each command in collection order with its own parameter. A null list, null item or
        /// null Command is skipped, and an exception from one command stops those after it.
        /// </summary>
        private void ExecuteCommands(System.Collections.ObjectModel.ObservableCollection<NewCommand> list)
        {
            if (list == null)
                return;
            foreach (NewCommand item in list)
            {
                if (item != null)
                {
                    if (item.Command != null)
                    {
                        item.Command.Execute(item.CommandParameter);
                    }
                   
                }
            }

        }

        #region MouseOver Management

        /// <summary>
        /// The starting fields hold the value last copied down into each hover and pressed
        /// property. They begin at the properties' defaults, so every state value follows its
        /// parent until it is given a different value.
        /// </summary>
        private Color startingMouseOverFillingColor = (Color)MouseOverFillingColorProperty.DefaultValue;
        private Color startingMouseOverBorderColor = (Color)MouseOverBorderColorProperty.DefaultValue;
        private Thickness startingMouseOverBorderWidth = (Thickness)MouseOverBorderWidthProperty.DefaultValue;
        private float startingMouseOverBorderRadius = (float)MouseOverBorderRadiusProperty.DefaultValue;
        private Color startingPressedFillingColor = (Color)PressedFillingColorProperty.DefaultValue;
        private Color startingPressedBorderColor = (Color)PressedBorderColorProperty.DefaultValue;
        private Thickness startingPressedBorderWidth = (Thickness)PressedBorderWidthProperty.DefaultValue;
        private float startingPressedBorderRadius = (float)PressedBorderRadiusProperty.DefaultValue;
        private ImageSource startingMouseOverImage = (ImageSource)MouseOverImageProperty.DefaultValue;
        private Style startingMouseOverImageStyle = (Style)MouseOverImageStyleProperty.DefaultValue;
        private ImageSource startingPressedImage = (ImageSource)PressedImageProperty.DefaultValue;
        private Style startingPressedImageStyle = (Style)PressedImageStyleProperty.DefaultValue;
        private string startingMouseOverText = (string)MouseOverTextProperty.DefaultValue;
        private Color startingMouseOverTextColor = (Color)MouseOverTextColorProperty.DefaultValue;
        private double startingMouseOverFontSize = (double)MouseOverFontSizeProperty.DefaultValue;
        private string startingMouseOverFontFamily = (string)MouseOverFontFamilyProperty.DefaultValue;
        private FontAttributes startingMouseOverFontAttributes = (FontAttributes)MouseOverFontAttributesProperty.DefaultValue;
        private TextDecorations startingMouseOverTextDecorations = (TextDecorations)MouseOverTextDecorationsProperty.DefaultValue;
        private string startingPressedText = (string)PressedTextProperty.DefaultValue;
        private Color startingPressedTextColor = (Color)PressedTextColorProperty.DefaultValue;
        private double startingPressedFontSize = (double)PressedFontSizeProperty.DefaultValue;
        private string startingPressedFontFamily = (string)PressedFontFamilyProperty.DefaultValue;
        private FontAttributes startingPressedFontAttributes = (FontAttributes)PressedFontAttributesProperty.DefaultValue;
        private TextDecorations startingPressedTextDecorations = (TextDecorations)PressedTextDecorationsProperty.DefaultValue;
        private Xamarin.Forms.View startingMouseOverCustomContent = (Xamarin.Forms.View)MouseOverCustomContentProperty.DefaultValue;
        private Xamarin.Forms.View startingPressedCustomContent = (Xamarin.Forms.View)PressedCustomContentProperty.DefaultValue;


        /// <summary>
        /// Snapshot of the normal look taken by ManageValues("Save") and written back by "Restore".
        /// They stay at their type defaults until the first Save.
        /// </summary>
        private Color NormalFillingColor { get; set; }
        private Color NormalBorderColor { get; set; }
        private Thickness NormalBorderWidth { get; set; }
        private float NormalCornerRadius { get; set; }
        private Style NormalStyle { get; set; }
        private Xamarin.Forms.View NormalCustomContent { get; set; }
        private string NormalText { get; set; }
        private Color NormalTextColor { get; set; }
        private double NormalFontSize { get; set; }
        private string NormalFontFamily { get; set; }
        private FontAttributes NormalFontAttributes { get; set; }
        private TextDecorations NormalTextDecorations { get; set; }
        /// <summary>
        /// Applies one named set of values to the elements: "Save" takes a snapshot, while
        /// "MouseOver", "Pressed" and "Restore" write to InnerFrame, OuterFrame, Img, Txt and
        /// ContentT. Any other string changes no element, but it still refreshes the Current
        /// mirrors.
        /// </summary>
        public void ManageValues(string occurrence)
        {

            switch (occurrence)
            {
                // Only properties are read, so this snapshot reflects the normal values even while
                // another state is showing on the elements.
                case "Save":
                    NormalFillingColor = FillingColor;
                    NormalBorderColor = BorderColor;
                    NormalBorderWidth = BorderWidth;
                    NormalCornerRadius = BorderRadius;
                    NormalText = Text;
                    NormalTextColor = TextColor;
                    NormalFontSize = FontSize;
                    NormalFontFamily = FontFamily;
                    NormalFontAttributes = FontAttributes;
                    NormalTextDecorations = TextDecorations;
                    NormalCustomContent = CustomContent;
                    break;
                // Writes every hover value, including nulls. A null MouseOverText or
                // MouseOverImage blanks Txt or Img while hovering.
                case "MouseOver":

                    InnerFrame.BackgroundColor = MouseOverFillingColor;
                    OuterFrame.BackgroundColor = MouseOverBorderColor;
                    OuterFrame.Padding = MouseOverBorderWidth;
                    OuterFrame.CornerRadius = MouseOverBorderRadius;
                    Img.Source = MouseOverImage;
                    Img.Style = MouseOverImageStyle;
                    Txt.Text = MouseOverText;
                    Txt.TextColor = MouseOverTextColor;
                    Txt.FontSize = MouseOverFontSize;
                    Txt.FontFamily = MouseOverFontFamily;
                    Txt.FontAttributes = MouseOverFontAttributes;
                    Txt.TextDecorations = MouseOverTextDecorations;
                    ContentT.Content = MouseOverCustomContent;
                    break;

                // Same fields as the hover case, taken from the pressed set, so one call fully
                // replaces the visible state.
                case "Pressed":
                    InnerFrame.BackgroundColor = PressedFillingColor;
                    OuterFrame.BackgroundColor = PressedBorderColor;
                    OuterFrame.Padding = PressedBorderWidth;
                    OuterFrame.CornerRadius = PressedBorderRadius;
                    Img.Source = PressedImage;
                    Img.Style = PressedImageStyle;
                    Txt.Text = PressedText;
                    Txt.TextColor = PressedTextColor;
                    Txt.FontSize = PressedFontSize;
                    Txt.FontFamily = PressedFontFamily;
                    Txt.FontAttributes = PressedFontAttributes;
                    Txt.TextDecorations = PressedTextDecorations;
                    ContentT.Content = PressedCustomContent;
                    break;

                // Frame and text values come from the snapshot, but CustomContent, Image and
                // ImageStyle are read live, because "Save" does not store them.
                case "Restore":
                    InnerFrame.BackgroundColor = NormalFillingColor;
                    OuterFrame.BackgroundColor = NormalBorderColor;
                    OuterFrame.Padding = NormalBorderWidth;
                    OuterFrame.CornerRadius = NormalCornerRadius;
                    ContentT.Content = CustomContent;
                    Img.Source = Image;
                    Img.Style = ImageStyle;
                    Txt.Text = NormalText;
                    Txt.TextColor = NormalTextColor;
                    Txt.FontSize = NormalFontSize;
                    Txt.FontFamily = NormalFontFamily;
                    Txt.FontAttributes = NormalFontAttributes;
                    Txt.TextDecorations = NormalTextDecorations;
                    break;

                default:
                    break;
            }
            // After any visual change, the Current properties are brought in line with what the
            // elements now show. "Save" is excluded because it changes no element.
            if (occurrence != "Save")
            {
                // Each mirror is compared before it is set, so bindings on a Current property are
                // notified only when the shown value actually differs.
                if (CurrentFillingColor != InnerFrame.BackgroundColor)
                    CurrentFillingColor = InnerFrame.BackgroundColor;
                if (CurrentBorderColor != OuterFrame.BackgroundColor)
                    CurrentBorderColor = OuterFrame.BackgroundColor;
                if (CurrentText != Txt.Text)
                    CurrentText = Txt.Text;
                if (CurrentTextColor != Txt.TextColor)
                    CurrentTextColor = Txt.TextColor;
                if (CurrentImage != Img.Source)
                    CurrentImage = Img.Source;
            }

        }

        #endregion

        #region Layout Management

        /// <summary>
        /// Arranges Img and Txt inside ItemsStack. The key selects which part to redo: image
        /// position, horizontal alignment or vertical alignment. Unknown keys do nothing.
        /// </summary>
        public void SetItemsPosition(string parameter)
        {
            // With custom content in ContentT, the image-and-text stack is left untouched for
            // every key.
            if (ContentT.Content != null) //Custom Layout
                return;
            switch (parameter)
            {
                case "ImagePosition":

                    // Both children are removed before one of the cases re-adds them, so the stack
                    // never holds either element twice and the add order alone decides which comes
                    // first.
                    ItemsStack.Children.Remove(Txt);
                    ItemsStack.Children.Remove(Img);
                    switch (ImagePosition)
                    {
                        // Horizontal row, image first. Img is pushed to its End and Txt to its
                        // Start, so both lean toward the gap between them: with spacing 8, the
                        // image sits 8 units left of the text.
                        case PositionEnum.Left:
                            ItemsStack.Orientation = StackOrientation.Horizontal;

                            Img.HorizontalOptions = LayoutOptions.End;
                            Img.VerticalOptions = LayoutOptions.Center;
                            ItemsStack.Children.Add(Img);

                            Txt.HorizontalOptions = LayoutOptions.Start;
                            Txt.VerticalOptions = LayoutOptions.Center;
                            ItemsStack.Children.Add(Txt);

                            break;
                        // Vertical column, image above text. Img hugs its bottom and Txt its top,
                        // so the pair meets at the ItemsSpacing gap.
                        case PositionEnum.Top:
                            ItemsStack.Orientation = StackOrientation.Vertical;

                            Img.HorizontalOptions = LayoutOptions.Center;
                            Img.VerticalOptions = LayoutOptions.End;
                            ItemsStack.Children.Add(Img);

                            Txt.HorizontalOptions = LayoutOptions.Center;
                            Txt.VerticalOptions = LayoutOptions.Start;
                            ItemsStack.Children.Add(Txt);

                            break;
                        // Mirror of Left: the text comes first, and the image follows to its
                        // right.
                        case PositionEnum.Right:
                            ItemsStack.Orientation = StackOrientation.Horizontal;

                            Txt.HorizontalOptions = LayoutOptions.End;
                            Txt.VerticalOptions = LayoutOptions.Center;
                            ItemsStack.Children.Add(Txt);

                            Img.HorizontalOptions = LayoutOptions.Start;
                            Img.VerticalOptions = LayoutOptions.Center;
                            ItemsStack.Children.Add(Img);
                            break;
                        // Mirror of Top: the text sits above the image, each aligned toward the
                        // other.
                        case PositionEnum.Bottom:
                            ItemsStack.Orientation = StackOrientation.Vertical;

                            Txt.HorizontalOptions = LayoutOptions.Center;
                            Txt.VerticalOptions = LayoutOptions.End;
                            ItemsStack.Children.Add(Txt);

                            Img.HorizontalOptions = LayoutOptions.Center;
                            Img.VerticalOptions = LayoutOptions.Start;
                            ItemsStack.Children.Add(Img);
                            break;
                        default:
                            break;
                    }
                    break;
                // Positions the whole ItemsStack horizontally in its container. The image and text
                // move together.
                case "HorizontalAligment":
                    switch (HorizontalItemsAligment)
                    {
                        case AligmentEnum.Start:
                            ItemsStack.HorizontalOptions = LayoutOptions.Start;
                            break;
                        case AligmentEnum.Center:
                            ItemsStack.HorizontalOptions = LayoutOptions.Center;

                            break;
                        case AligmentEnum.End:
                            ItemsStack.HorizontalOptions = LayoutOptions.End;

                            break;
                        default:
                            break;
                    }


                    break;
                // Vertical counterpart. Center, the default, places the stack in the middle of the
                // available height.
                case "VerticalAligment":
                    switch (VerticalItemsAligment)
                    {
                        case AligmentEnum.Start:
                            ItemsStack.VerticalOptions = LayoutOptions.Start;
                            break;
                        case AligmentEnum.Center:
                            ItemsStack.VerticalOptions = LayoutOptions.Center;

                            break;
                        case AligmentEnum.End:
                            ItemsStack.VerticalOptions = LayoutOptions.End;

                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Animation


        /// <summary>
        /// Scales the whole control. Being async void, callers cannot await it, and a new call can
        /// start while an earlier scaling is still running.
        /// </summary>
        private async void Animate(string action)
        {

            // With animations disabled, both actions do nothing and the scale stays as it is.
            if (EnableAnimation == true)
                switch (action)
                {
                    case "Pressed":
                        // Shrinks to AnimationValue over a fixed 100 ms. AnimationSpeed applies
                        // only to the release.
                        await this.ScaleTo(AnimationValue, 100, AnimationEasing);
                        break;
                    case "Released":
                        // Returns to full size over AnimationSpeed milliseconds (250 by default)
                        // with the same easing as the press.
                        await this.ScaleTo(1, AnimationSpeed, AnimationEasing);
                        break;
                    default:
                        break;
                }
        }

        #endregion

    }
}
