/*
 * Builds the visual tree for one item in a choose-image popup: a frame holding an image and a
 * caption, bound to a TextImageSuggestion's ImagePath and Word. Each call to LoadDataTemplate
 * returns a new frame, and root must be assigned first because every frame's tap handler is
 * root.OnItemTapped. Visual states switch the frame's colors between normal and selected.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using FFImageLoading.Forms;

using Matrix.ViewModels;

using Matrix.Services;
namespace Matrix.View.Popup
{
		public partial class ChooseImagePopup : global::Rg.Plugins.Popup.Pages.PopupPage,Matrix.Shared.Interfaces.IView
		{
			private sealed class ItemTemplateLoader
			{
				internal ChooseImagePopup root;

				internal object LoadDataTemplate()
				{
					var frame = new Frame();
					var nameScope = new NameScope();
					// Giving each frame its own name scope lets every item register "ItemFrame"
					// without clashing with the other items.
					NameScope.SetNameScope(frame, nameScope);
					((INameScope)nameScope).RegisterName("ItemFrame", frame);
					if (frame.StyleId == null)
					{
						frame.StyleId = "ItemFrame";
					}

					frame.Margin = new Thickness(10d);
					frame.Padding = new Thickness(5d);
					// A basis of 23% of the flex container's main axis means four items take 92%,
					// leaving the rest for their margins.
					FlexLayout.SetBasis(frame, (FlexBasis)new FlexBasis.FlexBasisTypeConverter().ConvertFromInvariantString("23%"));
					frame.HasShadow = false;
					frame.HeightRequest = 150d;

					var frameStyle = new Style(typeof(Frame));
					frameStyle.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = Color.Gray });
					frameStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
					// The explicit style repeats the Normal state's colors, so the frame looks
					// right before any visual state is applied.
					frame.Style = frameStyle;

					var tapGesture = new TapGestureRecognizer();
					tapGesture.Tapped += root.OnItemTapped;
					frame.GestureRecognizers.Add(tapGesture);

					var commonStates = new VisualStateGroup { Name = "CommonStates" };

					var normalState = new VisualState { Name = "Normal" };
					normalState.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = Color.Gray });
					normalState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White });
					commonStates.States.Add(normalState);

					// The state names must match the names the hosting container sets; Selected
					// gives a blue border and a light-blue fill.
					var selectedState = new VisualState { Name = "Selected" };
					selectedState.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = Color.RoyalBlue });
					selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#D0E8FF") });
					commonStates.States.Add(selectedState);

					VisualStateManager.GetVisualStateGroups(frame).Add(commonStates);

					var stack = new StackLayout
					{
						HorizontalOptions = LayoutOptions.Center,
						Orientation = StackOrientation.Vertical,
						Spacing = 5d,
						VerticalOptions = LayoutOptions.Center
					};

					// Shows the embedded logo while the image loads and keeps downloaded images in
					// cache for ten days.
					var image = new CachedImage
					{
						Aspect = Aspect.AspectFit,
						CacheDuration = TimeSpan.FromDays(10),
						HeightRequest = 100d,
						LoadingPlaceholder = (Xamarin.Forms.ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("resource://Matrix.Resources.Images.AppImages.MatrixLogoN.png"),
						WidthRequest = 100d
					};
					// Both bindings resolve against the item's BindingContext, which is expected
					// to be a TextImageSuggestion.
					image.SetBinding(CachedImage.SourceProperty, new Binding(nameof(TextImageSuggestion.ImagePath)));
					stack.Children.Add(image);

					var label = new Label
					{
						HorizontalOptions = LayoutOptions.Center,
						VerticalOptions = LayoutOptions.Center
					};
					label.SetBinding(Label.TextProperty, new Binding(nameof(TextImageSuggestion.Word)));
					stack.Children.Add(label);

					frame.Content = stack;
					return frame;
				}
			}
		}
}
