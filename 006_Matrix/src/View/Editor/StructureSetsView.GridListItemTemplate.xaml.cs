/*
 * Builds the per-item template for the structure sets grid: a bordered card that shows a preview
 * image, with a small header strip in its lower-left corner. A ReactiveLayout forms the card, and
 * its IsMouseOver and CurrentBorderColor values drive two parts of the template: the strip behind
 * the header and the margin of the outer ContentView. The PreviewImage and Name bindings resolve
 * against each item's BindingContext.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    public partial class StructureSetsView : Matrix.View.Controls.DisposableContent
    {
        private DataTemplate LoadDataTemplate()
        {
            // The factory runs each time an item is created, so every item gets its own
            // gridListItem, and the source bindings below point at that item's card.
            return new DataTemplate (() => {
                var gridListItem = new Controls.ReactiveLayout () {
                    StyleId = "GridListItem",
                    EnableTap=false,
                    VerticalOptions = LayoutOptions.FillAndExpand,

                    BorderWidth = new Thickness (5),
                    BorderRadius = 6,
                    BorderColor = Color.LightGray,
                    MouseOverBorderColor = (Color)Application.Current.Resources["SelectionColor"],
                    FillingColor = Color.White,
                };

                var previewImage = new Image () {
                    Margin = new Thickness (10),
                    Aspect = Aspect.AspectFill,
                };
                // Both resource keys must exist in the application resources when an item is
                // created, because the lookups cast the result directly.
                previewImage.SetBinding (Image.SourceProperty, new Binding ("PreviewImage", converter: (IValueConverter)Application.Current.Resources["DynamicImagePathConverter"]));

                var borderBox = new BoxView () {
                    Opacity = 0.8,

                    Triggers = {
                        new DataTrigger (typeof(BoxView)) {
                            // While the pointer is over the card, the strip's opacity rises from
                            // 0.8 to 1.0, and it drops back to 0.8 when the trigger stops
                            // matching.
                            Binding = new Binding ("IsMouseOver", source: gridListItem),
                            Value = "True",
                            Setters = {
                                new Setter {
                                    Property = Xamarin.Forms.VisualElement.OpacityProperty,
                                    Value= 1.0,
                                },
                            },
                        },
                    },
                };
                // The strip's background tracks the card's CurrentBorderColor, so the strip and
                // the border always share one color.
                borderBox.SetBinding (VisualElement.BackgroundColorProperty, new Binding ("CurrentBorderColor", source: gridListItem));

                var header = new Controls.HeaderLayout(){ 
                    ImageSource = "Images\\GridMiniN.png",

                    TitleStyle = (Style)Application.Current.Resources ["TextStyleLight"],
                    TitleLineBreakMode = LineBreakMode.TailTruncation,
                    TitleFontSize = 19,

                    Spacing = 5,
                    Margin = new Thickness(5)
                };
                header.SetBinding (Controls.HeaderLayout.TitleProperty, new Binding ("Name"));

                // Neither Grid defines rows or columns, so their children overlap. The image fills
                // the card, and Start/End places the 35-high frame at the bottom left.
                gridListItem.CustomContent = new Grid () {
                    Children = {
                        previewImage,

                        new Frame () {
                            CornerRadius = 3,
                            Padding = new Thickness (0),
                            Margin = new Thickness (5),

                            HeightRequest = 35,

                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.End,

                            Content = new Grid () {
                                Children = {
                                    borderBox,
                                    header
                                }
                            }
                        }
                    }
                };

                return new ContentView () {
                    Margin = 15,

                    Triggers = {
                        new DataTrigger (typeof(ContentView)) {
                            Binding = new Binding ("IsMouseOver", source: gridListItem),
                            Value = "True",
                            Setters = {
                                new Setter {
                                    // On hover the margin drops from 15 to 10, so the card grows
                                    // by 5 on every side while the item's slot keeps its size.
                                    Property = Xamarin.Forms.View.MarginProperty,
                                    Value= new Thickness(10),
                                },
                            },
                        },
                    },

                    Content = new Controls.AutoresizeLayout () {
                        ShadowBorderRadius =10,

                        ContentTemplate = gridListItem,
                    }
                };
            });
        }
    }
}
