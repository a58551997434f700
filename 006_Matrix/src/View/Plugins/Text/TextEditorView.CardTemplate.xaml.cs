/*
 * Builds, in code, the card that the text editor popup uses as a data template. The card is a
 * rounded bordered panel with a preview area above and a footer below, where the footer holds an
 * icon and the item's bound name. Styles and colours are looked up in the owning view's resources
 * first, then in the application's. The preview area stacks two images, and one mirrors the
 * other's source through a binding. Each card gets its own name scope, so the front image can be
 * found by name within that card.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.TextInputLayout;


namespace Matrix.View.Plugins.Text
{
    public partial class TextEditorView : PopupPage, IView
    {
        private sealed class CardTemplate
        {
            /// <summary>
            /// The view whose resource dictionary is searched first; when it is null, only
            /// application resources are used.
            /// </summary>
            private readonly TextEditorView owner;

            internal CardTemplate(TextEditorView owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Each call builds a fresh element tree, so no controls are shared between cards; the
            /// returned object is the root SfBorder.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var selectedCardPreviewImage = new Image { Source = ImageSource.FromFile("DinoTest128.png") };

                var previewImage = new Image { Aspect = Aspect.AspectFill };
                // Bound to the other image's Source, so both layers show the same picture; this
                // one fills and crops, while the front image keeps the default aspect.
                previewImage.SetBinding(Image.SourceProperty, new Binding { Source = selectedCardPreviewImage, Path = "Source" });

                var nameLabel = new Label { Style = (Style)FindResource("TextStyleDark"),
                    FontSize = (double)new FontSizeConverter().ConvertFromInvariantString("15"), VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                };
                // With no Source set, the path resolves against the card's BindingContext, so the
                // templated item needs a Name property.
                nameLabel.SetBinding(Label.TextProperty, new Binding { Path = "Name" });

                var footer = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(10,0,10,0), Children =
                    {
                        new Image { Source= ImageSource.FromFile("CellaMini.png"), HeightRequest = 20, WidthRequest = 20,
                            VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start
                        },
                        nameLabel
                    }
                };
                // Row 1 is the 20* row and the preview border stays in row 0, so the card splits
                // its height 80 to 20.
                Grid.SetRow(footer, 1);

                var card = new SfBorder { BorderColor = (Color)FindResource("CardColor"), BackgroundColor = (Color)FindResource("CardColor"), Margin = new Thickness(10), CornerRadius = new Thickness(7),
                    Content = new Grid {
                        RowDefinitions =
                        {
                            new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("80*")},
                            new RowDefinition {Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("20*")},
                        },
                        Children = {
                            new SfBorder { BorderColor = (Color)FindResource("CardColor"), BackgroundColor = Color.White, VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(5, 5, 5, -6), CornerRadius = new Thickness(7), Content =
                                    new Grid {
                                        Children = {
                                            previewImage,
                                            selectedCardPreviewImage
                                        }
                                    }
                            },
                            footer
                        }
                    }
                };

                var nameScope = new NameScope();
                // The scope is attached to the card, so the name registered next is local to each
                // card.
                NameScope.SetNameScope(card, nameScope);
                ((INameScope)nameScope).RegisterName("SelectedCardPreviewImage", selectedCardPreviewImage);
                // A StyleId that is already set is kept.
                if (selectedCardPreviewImage.StyleId == null)
                {
                    selectedCardPreviewImage.StyleId = "SelectedCardPreviewImage";
                }

                return card;
            }

            private object FindResource(string key)
            {
                // Owner resources take precedence; on a miss, the lookup falls through to the
                // application dictionary.
                if (owner != null && owner.Resources != null && owner.Resources.TryGetValue(key, out var value))
                {
                    return value;
                }
                // The caller casts the result, so a value of the wrong type throws
                // InvalidCastException.
                return Application.Current.Resources[key];
            }
        }
    }
}
