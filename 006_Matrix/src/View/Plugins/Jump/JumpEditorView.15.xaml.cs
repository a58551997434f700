using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Border;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    /// <summary>
    /// Editor del plugin jump
    /// </summary>
    public partial class JumpEditorView : PopupPage, IView
    {

        /// <summary>
        /// Evento gestito a mano che cambia la direzione di confronto e aggiorna il frame di previsualizzazione
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangeVariant_Selected(object sender, Syncfusion.ListView.XForms.ItemSelectedEventArgs e)
        {
            try
            {
                JumpBookmark jump = ((JumpBookmark)this.BindingContext);

                // Each index sets a position and direction pair. Even indexes choose Plus and odd
                // ones Minus, and index / 2 picks the position: 0–1 Last, 2–3 Favourite, 4–5
                // SecondFavourite, 6–7 BestOdds. Index 5, for example, gives SecondFavourite with
                // Minus. Any other index leaves both fields unchanged, but the preview is still
                // refreshed below.
                switch (e.Index)
                {
                    case 0:
                        jump.HandicapPosition = (int)GreyhoundComparisonHandicapPosition.Last;
                        jump.HandicapDirection = (int)GreyhoundComparisonHandicapDirection.Plus;
                        break;

                    case 1:
                        jump.HandicapPosition = (int)GreyhoundComparisonHandicapPosition.Last;
                        jump.HandicapDirection = (int)GreyhoundComparisonHandicapDirection.Minus;
                        break;

                    case 2:
                        jump.HandicapPosition = (int)GreyhoundComparisonHandicapPosition.Favourite;
                        jump.HandicapDirection = (int)GreyhoundComparisonHandicapDirection.Plus;
                        break;

                    case 3:
                        jump.HandicapPosition = (int)GreyhoundComparisonHandicapPosition.Favourite;
                        jump.HandicapDirection = (int)GreyhoundComparisonHandicapDirection.Minus;
                        break;

                    case 4:
                        jump.HandicapPosition = (int)GreyhoundComparisonHandicapPosition.SecondFavourite;
                        jump.HandicapDirection = (int)GreyhoundComparisonHandicapDirection.Plus;
                        break;

                    case 5:
                        jump.HandicapPosition = (int)GreyhoundComparisonHandicapPosition.SecondFavourite;
                        jump.HandicapDirection = (int)GreyhoundComparisonHandicapDirection.Minus;
                        break;

                    case 6:
                        jump.HandicapPosition = (int)GreyhoundComparisonHandicapPosition.BestOdds;
                        jump.HandicapDirection = (int)GreyhoundComparisonHandicapDirection.Plus;
                        break;

                    case 7:
                        jump.HandicapPosition = (int)GreyhoundComparisonHandicapPosition.BestOdds;
                        jump.HandicapDirection = (int)GreyhoundComparisonHandicapDirection.Minus;
                        break;
                }

                // The preview is read only after both fields are set, so the image reflects the
                // new pair rather than a half-updated one.
                SelectedItemGridPreviewImage.Source = ((JumpBookmark)this.BindingContext).Preview;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the popup stays open and the selection
                // event does not propagate the error.
                LogHelper.ExceptionHandler("Preview change failed", ex, Logger.CommonLogFile);
            }
        }

        /// <summary>
        /// Evento che apre il popup di conferma
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void deleteButton_Clicked(object sender, EventArgs e)
        {
            JumpBookmark jumpBookmark = (JumpBookmark)this.BindingContext;
            // Continues only when the user answers Yes. The shortcut name is inserted into the
            // localized confirmation text.
            if (await PopupManager.ShowPopup(new YesNoView(string.Format(AppResources.JumpDeleteBookmark, jumpBookmark.Name))))
            {
                IJumpManager jumpManager = new GreyhoundJumpManager();

                // Any mode other than back is treated as lay.
                if (jumpBookmark.Mode == JumpManagerVM.JUMP_MANAGER_MODE_BACK)
                {
                    // The shortcut leaves the in-memory list only when the manager reports
                    // success, so the list keeps matching what is stored.
                    if (jumpManager.DeleteBackBookmark(jumpBookmark.BookmarkId) == true)
                    {
                        JumpManagerVM.Instance.BackBookmarks.Remove(jumpBookmark);
                    }
                }
                else
                {
                    if (jumpManager.DeleteLayBookmark(jumpBookmark.BookmarkId) == true)
                    {
                        JumpManagerVM.Instance.LayBookmarks.Remove(jumpBookmark);
                    }
                }

                // After a confirmed deletion the popup closes even if the manager call returned
                // false. On No it stays open.
                await PopupNavigation.Instance.PopAsync();
            }
        }

        /// <summary>
        /// Crea il template dell'anteprima della griglia con il nome del bookmark corrente
        /// </summary>
        /// <returns>Template dell'anteprima</returns>
        private DataTemplate CreateSelectedItemPreviewTemplate()
        {
            // The factory runs once for each created item, so every item gets its own image,
            // border and label instances.
            return new DataTemplate(() =>
            {
                Image selectedItemGridPreviewImage = new Image
                {
                    Source = "DinoTestGriglia.png",
                    StyleId = "SelectedItemGridPreviewImage"
                };

                Image previewImage = new Image
                {
                    Aspect = Aspect.AspectFill
                };
                // The background image takes its Source from the overlay image, so both always
                // show the same picture. The lower one fills the frame with AspectFill, and the
                // upper one keeps its own aspect.
                previewImage.SetBinding(Image.SourceProperty, new Binding("Source", source: selectedItemGridPreviewImage));

                Grid imageGrid = new Grid();
                imageGrid.Children.Add(previewImage);
                // Children added later are drawn on top, so this order puts the named overlay
                // image above the filled background.
                imageGrid.Children.Add(selectedItemGridPreviewImage);

                // The negative bottom margin of -6 lets the image frame reach slightly into the
                // name row below.
                SfBorder imageBorder = new SfBorder
                {
                    CornerRadius = new Thickness(7),
                    BorderColor = (Color)FindResource("PrimaryColorLightTheme"),
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(5, 5, 5, -6),
                    Content = imageGrid
                };

                Image gridIcon = new Image
                {
                    Source = "GrigliaMini.png",
                    HeightRequest = 20,
                    WidthRequest = 20,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };

                Label nameLabel = new Label
                {
                    Style = (Style)FindResource("TextStyleDark"),
                    FontSize = 15,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                // The path is resolved against the item's BindingContext, so that context must
                // expose Current.Name.
                nameLabel.SetBinding(Label.TextProperty, "Current.Name");

                StackLayout nameStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(10, 0, 10, 0)
                };
                Grid.SetRow(nameStack, 1);
                nameStack.Children.Add(gridIcon);
                nameStack.Children.Add(nameLabel);

                Grid contentGrid = new Grid();
                // Star heights of 80 and 20 split the card proportionally: the image gets 80% of
                // the height and the name row 20%.
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
                contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
                contentGrid.Children.Add(imageBorder);
                contentGrid.Children.Add(nameStack);

                SfBorder rootBorder = new SfBorder
                {
                    CornerRadius = new Thickness(7),
                    BorderColor = (Color)FindResource("PrimaryColorLightTheme"),
                    BackgroundColor = (Color)FindResource("PrimaryColorLightTheme"),
                    Margin = new Thickness(20),
                    Content = contentGrid
                };

                return rootBorder;
            });
        }

        /// <summary>
        /// Cerca una risorsa prima nella pagina e poi nell'applicazione
        /// </summary>
        /// <param name="key">Chiave della risorsa</param>
        /// <returns>La risorsa trovata</returns>
        private object FindResource(string key)
        {
            // Page resources take precedence over application ones. The null check covers a page
            // with no dictionary of its own. A key missing in both places throws from the
            // application dictionary's indexer.
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
