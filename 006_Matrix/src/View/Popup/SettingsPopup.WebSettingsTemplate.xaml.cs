/*
 * Builds the web section of the settings popup in code and returns its root. The tree is a
 * ScrollView holding a padded ContentView, which holds a 700-wide column. That column contains a
 * title, a divider and a stack of five sections: search engine, home page, favorite websites,
 * filters and mobile websites. The settings and command bindings name no source, so they resolve
 * against the BindingContext inherited by the returned tree, which must expose CurrentUserSettings
 * and the three Add commands. Before returning, five controls are registered by name in a scope
 * attached to the root.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Matrix.View.Controls;
using Matrix.Resources;
using Matrix.Shared.Enums;
using Matrix.ViewModels;
using Matrix.Helpers;
using Matrix.Shared.Interfaces;
using SelectionMode = Xamarin.Forms.SelectionMode;

namespace Matrix.View.Popup
{
    public partial class SettingsPopup : PopupPage, IView
    {

        /// <summary>
        /// Creates a fresh set of views on every call and returns the outer ScrollView typed as
        /// object.
        /// </summary>
        private object LoadWebSettingsTemplate()
        {
            var scrollView = new ScrollView();
            // A uniform 20-unit padding on all four sides keeps the column off the scroll edges.
            var contentView = new ContentView { Padding = new Thickness(20d) };
            // Centers a column that requests a width of 700 units; Spacing 20 separates the title,
            // the divider and the sections block.
            var mainLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 20d,
                WidthRequest = 700d
            };

            // Section title
            var webTitle = new HeaderLayout
            {
                Title = Translate("Web"),
                HorizontalOptions = LayoutOptions.Center,
                TitleStyle = (Style)FindResource("TitleTextStyleLight")
            };
            webTitle.SetValue(HeaderLayout.ImageSourceProperty, "Images\\SFWebN.png");
            mainLayout.Children.Add(webTitle);

            var fence = new BoxView
            {
                Margin = new Thickness(0d, 0d, 0d, 20d),
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)FindResource("HorizontalFence"),
                VerticalOptions = LayoutOptions.Start
            };
            // The divider's width follows the title's laid-out Width. Width is -1 until the title
            // is measured, so the divider takes its real width only after the first layout pass.
            fence.SetBinding(VisualElement.WidthRequestProperty, new Binding("Width", source: webTitle));
            mainLayout.Children.Add(fence);

            // Spacing 80 puts a wide gap between each of the five sections added below.
            var sectionsLayout = new StackLayout { Spacing = 80d };

            // Favorite search engine
            var searchEngineHeader = new HeaderLayout
            {
                Title = Translate("FavoriteSearchEngine"),
                TitleStyle = (Style)FindResource("HeaderTextStyleLight")
            };
            searchEngineHeader.SetValue(HeaderLayout.ImageSourceProperty, "Images\\WebSearchMiniN.png");
            // Vertical orientation stacks the header's title and its additional content instead of
            // placing them side by side.
            searchEngineHeader.SetValue(HeaderLayout.OrientationProperty, StackOrientation.Vertical);

            var searchEngineContent = new StackLayout();
            var searchEnginePicker = new Picker { IsTabStop = false };
            // Path "." with an explicit source hands the enum resource object itself to the
            // converter, and the converter's result becomes the items. Because a source is given,
            // this binding does not depend on the BindingContext.
            searchEnginePicker.SetBinding(Picker.ItemsSourceProperty, new Binding(".",
                converter: (IValueConverter)FindResource("EnumToListConverter"),
                source: FindResource("SearchEngineEnum")));
            // TwoWay writes the picked item back to CurrentUserSettings.FavoriteSearchEngine. With
            // no ItemDisplayBinding, the Picker shows each item's ToString text.
            searchEnginePicker.SetBinding(Picker.SelectedItemProperty, new Binding("CurrentUserSettings.FavoriteSearchEngine", BindingMode.TwoWay));
            searchEngineContent.Children.Add(searchEnginePicker);

            var searchEngineDescription = new Label
            {
                Text = Translate("FavoriteSearchEngineDescription"),
                TextColor = Color.Gray
            };
            searchEngineContent.Children.Add(searchEngineDescription);

            // The picker and its gray description are hosted together as the header's additional
            // content rather than added to sectionsLayout directly.
            searchEngineHeader.SetValue(HeaderLayout.AdditionalContentTemplateProperty, searchEngineContent);
            sectionsLayout.Children.Add(searchEngineHeader);

            // Home page
            var homeInput = new DInputLayout
            {
                ErrorText = Translate("URLErrorText"),
                HintText = Translate("BrowserHomeHint")
            };
            homeInput.SetValue(DInputLayout.BorderRadiusProperty, 5f);
            // The input is given the URL check kind, alongside the URLErrorText message set above.
            homeInput.SetValue(DInputLayout.InputCheckProperty, InputCheckEnum.URL);

            var homeHeader = new HeaderLayout
            {
                Title = Translate("Home"),
                TitleStyle = (Style)FindResource("HeaderTextStyleLight")
            };
            homeHeader.SetValue(HeaderLayout.ImageSourceProperty, "Images/HomeMiniN.png");
            // The home header is placed inside the input layout as its custom header, and the
            // Entry below becomes its box content.
            homeInput.SetValue(DInputLayout.CustomHeaderTemplateProperty, homeHeader);

            var homeEntry = new Entry { Placeholder = Translate("WebsiteExample") };
            // No mode is given, so the Entry.Text default of TwoWay applies and typing updates
            // CurrentUserSettings.HomePage.
            homeEntry.SetBinding(Entry.TextProperty, new Binding("CurrentUserSettings.HomePage"));
            homeInput.SetValue(DInputLayout.BoxTemplateProperty, homeEntry);
            sectionsLayout.Children.Add(homeInput);

            // Favorite websites
            var favoritesLayout = new StackLayout();
            var favoritesHeader = new HeaderLayout
            {
                Title = Translate("FavoriteWebsites"),
                TitleStyle = (Style)FindResource("HeaderTextStyleLight")
            };
            favoritesHeader.SetValue(HeaderLayout.ImageSourceProperty, "Images/FullStarMiniN.png");

            // AutomationId and ClassId differ across the three Add buttons (Favorites, Filters,
            // Mobile), so each button can be told apart.
            var addFavoriteWebsiteButton = new ReactiveLayout
            {
                AutomationId = "Favorites",
                ClassId = "FavoriteWebsite",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)FindResource("ReactivePopupDownButton"),
                Text = Translate("Add"),
                VerticalOptions = LayoutOptions.Center
            };
            addFavoriteWebsiteButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images/AddMini.png"));
            addFavoriteWebsiteButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("AddFavoriteWebsiteCommand"));
            // Besides its bound command, only this Add button also subscribes
            // AddFavoriteWebsiteButton_Tapped. The filter and mobile buttons rely on their
            // commands alone.
            addFavoriteWebsiteButton.Tapped += AddFavoriteWebsiteButton_Tapped;
            favoritesHeader.SetValue(HeaderLayout.AdditionalContentTemplateProperty, addFavoriteWebsiteButton);
            favoritesLayout.Children.Add(favoritesHeader);

            var favoritesFrame = new Frame { Style = (Style)FindResource("ListsFrameStyle") };
            // A vertical grid with Span 1 gives a single full-width column. The DataTemplate built
            // from a method calls LoadFavoriteWebsiteTemplate each time an item view is created,
            // so items never share controls.
            var favoritesList = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 1 },
                ItemTemplate = new DataTemplate(LoadFavoriteWebsiteTemplate)
            };
            favoritesList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("CurrentUserSettings.FavoriteWebsites"));
            favoritesFrame.Content = favoritesList;
            favoritesLayout.Children.Add(favoritesFrame);
            sectionsLayout.Children.Add(favoritesLayout);

            // Filters
            var filtersLayout = new StackLayout();
            var filtersHeader = new HeaderLayout
            {
                Title = Translate("Filters"),
                TitleStyle = (Style)FindResource("HeaderTextStyleLight"),
                VerticalOptions = LayoutOptions.Center
            };
            filtersHeader.SetValue(HeaderLayout.ImageSourceProperty, "Images/FullFilterMiniN.png");

            var filtersActions = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10d
            };

            // ItemDisplayBinding with path "." runs each item through TranslateConverter for its
            // shown text only, so SelectedItem still holds the raw enum value.
            var webFiltersAccessModePicker = new Picker
            {
                ItemDisplayBinding = new Binding(".", converter: (IValueConverter)FindResource("TranslateConverter")),
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 150d
            };
            // Same pattern as the search engine picker: the AccessModeEnum resource goes through
            // the converter to produce the items.
            webFiltersAccessModePicker.SetBinding(Picker.ItemsSourceProperty, new Binding(".",
                converter: (IValueConverter)FindResource("EnumToArrayConverter"),
                source: FindResource("AccessModeEnum")));
            // No mode is given, so this binding uses the default mode of Picker.SelectedItem.
            webFiltersAccessModePicker.SetBinding(Picker.SelectedItemProperty, new Binding("CurrentUserSettings.SelectedWebFiltersAccessMode"));
            filtersActions.Children.Add(webFiltersAccessModePicker);

            var addFilteredWebsiteButton = new ReactiveLayout
            {
                AutomationId = "Filters",
                ClassId = "FilteredWebsite",
                Style = (Style)FindResource("ReactivePopupDownButton"),
                Text = Translate("Add"),
                VerticalOptions = LayoutOptions.Center
            };
            addFilteredWebsiteButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images/AddMini.png"));
            addFilteredWebsiteButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("AddFilteredWebsiteCommand"));
            filtersActions.Children.Add(addFilteredWebsiteButton);

            // The access-mode picker and the Add button sit in one horizontal row, 10 units apart,
            // as the header's single additional content.
            filtersHeader.SetValue(HeaderLayout.AdditionalContentTemplateProperty, filtersActions);
            filtersLayout.Children.Add(filtersHeader);

            // The filter list frame gets its own inner StackLayout before joining the section,
            // unlike the favorite and mobile frames, which are added directly.
            var filtersListLayout = new StackLayout();
            var filtersFrame = new Frame { Style = (Style)FindResource("ListsFrameStyle") };
            var filtersList = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 1 },
                ItemTemplate = new DataTemplate(LoadWebFilterTemplate)
            };
            // Each entry of CurrentUserSettings.WebFilters is drawn by LoadWebFilterTemplate.
            filtersList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("CurrentUserSettings.WebFilters"));
            filtersFrame.Content = filtersList;
            filtersListLayout.Children.Add(filtersFrame);
            filtersLayout.Children.Add(filtersListLayout);
            sectionsLayout.Children.Add(filtersLayout);

            // Mobile websites
            var mobileLayout = new StackLayout();
            var mobileHeader = new HeaderLayout
            {
                Title = Translate("MobileWebsites"),
                TitleStyle = (Style)FindResource("HeaderTextStyleLight"),
                VerticalOptions = LayoutOptions.Center
            };
            mobileHeader.SetValue(HeaderLayout.ImageSourceProperty, "Images/SmartphoneMiniN.png");

            var addMobileWebsiteButton = new ReactiveLayout
            {
                AutomationId = "Mobile",
                ClassId = "MobileWebsite",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)FindResource("ReactivePopupDownButton"),
                Text = Translate("Add"),
                VerticalOptions = LayoutOptions.Center
            };
            addMobileWebsiteButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images/AddMini.png"));
            addMobileWebsiteButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("AddMobileWebsiteCommand"));
            mobileHeader.SetValue(HeaderLayout.AdditionalContentTemplateProperty, addMobileWebsiteButton);
            mobileLayout.Children.Add(mobileHeader);

            var mobileFrame = new Frame { Style = (Style)FindResource("ListsFrameStyle") };
            var mobileList = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 1 },
                ItemTemplate = new DataTemplate(LoadMobileWebsiteTemplate)
            };
            // Each entry of CurrentUserSettings.MobileWebsites is drawn by
            // LoadMobileWebsiteTemplate in a single-select, one-column list like the other two
            // lists.
            mobileList.SetBinding(ItemsView.ItemsSourceProperty, new Binding("CurrentUserSettings.MobileWebsites"));
            mobileFrame.Content = mobileList;
            mobileLayout.Children.Add(mobileFrame);
            sectionsLayout.Children.Add(mobileLayout);

            // The tree is assembled bottom-up, so nothing is attached to the ScrollView until
            // every section is complete.
            mainLayout.Children.Add(sectionsLayout);
            contentView.Content = mainLayout;
            scrollView.Content = contentView;

            var nameScope = new NameScope();
            // A new NameScope is attached to the returned root, so the names below are registered
            // in a scope owned by this tree.
            NameScope.SetNameScope(scrollView, nameScope);
            // These string keys are the only handles kept for these five controls; any code that
            // looks them up must use the same spelling.
            RegisterTemplateName(nameScope, "WebTitle", webTitle);
            RegisterTemplateName(nameScope, "AddFavoriteWebsiteButton", addFavoriteWebsiteButton);
            RegisterTemplateName(nameScope, "WebFiltersAccessModePicker", webFiltersAccessModePicker);
            RegisterTemplateName(nameScope, "AddFilteredWebsiteButton", addFilteredWebsiteButton);
            RegisterTemplateName(nameScope, "AddMobileWebsiteButton", addMobileWebsiteButton);

            // The caller receives the fully built tree; its bindings resolve once it inherits a
            // BindingContext.
            return scrollView;
        }

    }

}
