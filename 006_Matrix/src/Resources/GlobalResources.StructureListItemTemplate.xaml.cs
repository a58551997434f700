/*
 * Builds, in code, the visual tree for one structure list item: a ReactiveLayout with a gray
 * rounded border whose hover colors come from the "SelectionColor" resource, holding a two-row
 * grid with a framed profile image on top and a footer of a structure icon and a bound name label
 * below. Every resource key the tree needs goes through FindResource, which searches the
 * parentValues chain first and then the application's resources. Any parent dictionaries must
 * therefore be in parentValues before LoadDataTemplate is called, or their keys will not be found.
 */
namespace Matrix.Resources {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Matrix.View.Controls;
    
    
    public partial class GlobalResources : global::Xamarin.Forms.ResourceDictionary {
        
        private sealed partial class StructureListItemTemplate {
            /// <summary>The template's parent chain, searched for resources.</summary>
            internal object[] parentValues;

            
            /// <summary>
            /// Each call creates a new, unshared tree. The bindings without a source resolve
            /// against the binding context the item receives from its list.
            /// </summary>
            internal object LoadDataTemplate() {
                ReactiveLayout structureListItem = new ReactiveLayout();
                // A StyleId that is already set on the new layout is kept, not replaced.
                if (structureListItem.StyleId == null) {
                    structureListItem.StyleId = "StructureListItem";
                }
                structureListItem.SetValue(ReactiveLayout.EnableTapProperty, false);
                structureListItem.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                structureListItem.SetValue(ReactiveLayout.BorderWidthProperty, new Thickness(10D, 10D, 10D, 0D));
                structureListItem.SetValue(ReactiveLayout.BorderRadiusProperty, 10F);
                structureListItem.SetValue(ReactiveLayout.BorderColorProperty, Color.LightGray);
                // The cast throws an InvalidCastException if "SelectionColor" resolves to
                // something other than a Color.
                structureListItem.MouseOverBorderColor = (Color)this.FindResource("SelectionColor");
                structureListItem.SetValue(ReactiveLayout.FillingColorProperty, Color.LightGray);
                structureListItem.MouseOverFillingColor = (Color)this.FindResource("SelectionColor");
                
                Grid grid = new Grid();
                grid.RowSpacing = 0D;
                // Star heights split the space 80:20, so a 100-unit-high item gives 80 units to
                // the image and 20 to the footer.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80D, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20D, GridUnitType.Star) });
                
                Frame frame = new Frame();
                frame.Padding = new Thickness(0D);
                frame.CornerRadius = 10F;
                frame.BackgroundColor = Color.White;
                // The explicit source binds the frame's border to the layout's own
                // CurrentBorderColor, not to the data item, so the image border follows the
                // layout's border color.
                frame.SetBinding(Frame.BorderColorProperty, new Binding("CurrentBorderColor", source: structureListItem));
                frame.VerticalOptions = LayoutOptions.FillAndExpand;
                frame.HorizontalOptions = LayoutOptions.FillAndExpand;
                
                Image profileImage = new Image();
                // Path "." passes the whole data item to the converter, which produces the image
                // source.
                profileImage.SetBinding(Image.SourceProperty, new Binding(".", converter: (IValueConverter)this.FindResource("GetProfileImageConverter")));
                profileImage.Aspect = Aspect.AspectFit;
                frame.Content = profileImage;
                grid.Children.Add(frame);
                
                StackLayout footer = new StackLayout();
                footer.Orientation = StackOrientation.Horizontal;
                // The footer goes in the second, 20-star row. The frame, with no row set, stays in
                // row 0.
                Grid.SetRow(footer, 1);
                footer.Margin = new Thickness(10D, 0D, 5D, 0D);
                
                Image structureIcon = new Image();
                structureIcon.Source = ImageSource.FromFile("Images\\StructureMiniN.png");
                structureIcon.VerticalOptions = LayoutOptions.Center;
                structureIcon.HorizontalOptions = LayoutOptions.Start;
                footer.Children.Add(structureIcon);
                
                Label nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLabel.Style = (Style)this.FindResource("TextStyleLight");
                nameLabel.VerticalOptions = LayoutOptions.Center;
                nameLabel.HorizontalOptions = LayoutOptions.Start;
                nameLabel.Margin = new Thickness(5D, 0D, 5D, 0D);
                footer.Children.Add(nameLabel);
                grid.Children.Add(footer);
                
                // The grid becomes the layout's CustomContent, not its Content.
                structureListItem.SetValue(ReactiveLayout.CustomContentProperty, grid);
                return structureListItem;
            }
            
            /// <summary>
            /// Lookup order: each parent in array order, checking a ResourceDictionary directly or
            /// a VisualElement's Resources, then Application.Current.Resources. The first match
            /// wins, and a null parentValues goes straight to the application.
            /// </summary>
            private object FindResource(string key) {
                object value;
                if (this.parentValues != null) {
                    foreach (object parent in this.parentValues) {
                        ResourceDictionary dictionary = parent as ResourceDictionary;
                        if (dictionary != null && dictionary.TryGetValue(key, out value)) {
                            return value;
                        }
                        VisualElement element = parent as VisualElement;
                        if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value)) {
                            return value;
                        }
                    }
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value)) {
                    return value;
                }
                // A key found nowhere fails loudly instead of returning null.
                throw new InvalidOperationException("StaticResource not found for key " + key);
            }
        }
    }
}
