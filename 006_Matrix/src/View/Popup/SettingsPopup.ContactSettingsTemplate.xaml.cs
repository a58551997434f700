/*
 * Builds the contacts page of the settings popup in code rather than XAML. The left column holds
 * the contact list, a small add button and a phone switch. The right column shows either a large
 * add button or the selected contact's picture, name, email, phone and edit and delete buttons.
 * Each element is registered by name in a NameScope set on the root. Bindings with no explicit
 * source resolve against the BindingContext the root inherits, which is where CurrentUserSettings
 * and the commands come from. Column and button visibility follow the selected contact and the
 * root DStack's IsInSwitchSize.
 */
using Plugin.FilePicker.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.ListView.XForms;
using Matrix.Helpers;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.View.Plugins.Speak;
using Matrix.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using System.Text.Json;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using Matrix.View.Controls;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms.BehaviorsPack;
using Matrix.Shared.Enums;
using Syncfusion.DataSource;
using Syncfusion.XForms.Graphics;
using ExtendedControls.ExtCollectionView.XForms.Control;

namespace Matrix.View.Popup
{
	public partial class SettingsPopup : Rg.Plugins.Popup.Pages.PopupPage, IView
	{

		/// <summary>
		/// Creates the named elements first so they can be registered before they are configured
		/// and nested. Returns the root DStack as object.
		/// </summary>
		private object LoadContactSettingsTemplate()
		{
			var contactSettings = new DStack();
			var leftOptions = new Grid();
			var contactsListView = new SfListView();
			var listAddContactButton = new ReactiveLayout();
			var biggAddContactButton = new ReactiveLayout();
			var selectedContactDetails = new StackLayout();
			var editContactDetailsButton = new ReactiveLayout();
			var deleteContactButton = new ReactiveLayout();

			var nameScope = new NameScope();
			// The scope is attached to the root, so name lookups that start anywhere inside the
			// returned tree find these registrations.
			NameScope.SetNameScope(contactSettings, nameScope);
			RegisterTemplateName(nameScope, "ContactSettings", contactSettings);
			RegisterTemplateName(nameScope, "LeftOptions", leftOptions);
			RegisterTemplateName(nameScope, "ContactsListView", contactsListView);
			RegisterTemplateName(nameScope, "ListAddContactButton", listAddContactButton);
			RegisterTemplateName(nameScope, "BiggAddContactButton", biggAddContactButton);
			RegisterTemplateName(nameScope, "SelectedContactDetails", selectedContactDetails);
			RegisterTemplateName(nameScope, "EditContactDetailsButton", editContactDetailsButton);
			RegisterTemplateName(nameScope, "DeleteContactButton", deleteContactButton);

			// Orientation is fixed horizontal and 550 is handed to the DStack as its switch width.
			// The trigger and bindings below read its IsInSwitchSize.
			contactSettings.SetValue(DStack.CanChangeOrientationProperty, false);
			contactSettings.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
			contactSettings.SetValue(DStack.SwitchElementsWidthProperty, 550d);

			var mainGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };

			var mainStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 0
			};

			// Contacts list column
			leftOptions.BackgroundColor = Color.FromHex("#F2F2F2");
			leftOptions.RowSpacing = 0;
			leftOptions.WidthRequest = 300;

			var switchSizeTrigger = new DataTrigger(typeof(Grid))
			{
				Binding = new Binding("IsInSwitchSize", source: contactSettings),
				Value = "True"
			};
			switchSizeTrigger.Setters.Add(new Setter { Property = Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
			leftOptions.Triggers.Add(switchSizeTrigger);

			// Rows are auto, star, auto: the list spans the first two, and the add button sits in
			// row 2. Row 3 for the phone switch is appended further down.
			leftOptions.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			leftOptions.RowDefinitions.Add(new RowDefinition());
			leftOptions.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			Grid.SetRowSpan(contactsListView, 2);
			contactsListView.ItemSize = 75;
			contactsListView.SetBinding(SfListView.ItemsSourceProperty, "CurrentUserSettings.FilteredContactsList");
			contactsListView.SetBinding(SfListView.SelectedItemProperty, "CurrentUserSettings.CurrentUserContact");
			contactsListView.ItemTemplate = CreateContactItemTemplate();
			contactsListView.SelectedItemTemplate = CreateContactItemTemplate();
			leftOptions.Children.Add(contactsListView);

			Grid.SetRow(listAddContactButton, 2);
			listAddContactButton.Margin = new Thickness(10);
			listAddContactButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\AddMini.png"));
			// Mirrors the details panel's IsVisible while the large add button binds the inverse,
			// so exactly one of the two add buttons is set visible.
			listAddContactButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: selectedContactDetails));
			// Values set directly on the element, such as Margin above, take precedence over the
			// style's setters whatever the assignment order.
			listAddContactButton.Style = (Style)FindStaticResource("ReactiveHorizontalButton");
			listAddContactButton.SetBinding(ReactiveLayout.TapCommandProperty, "AddContactCommand");
			// Tapping runs both the bound AddContactCommand and this handler.
			listAddContactButton.Tapped += ListAddContactButton_Tapped;
			listAddContactButton.Text = Translate("AddContact");
			listAddContactButton.VerticalOptions = LayoutOptions.Center;
			leftOptions.Children.Add(listAddContactButton);

			// The phone, under the contacts it calls: the player's call controls and the console's
			// phone link work only while it is on.
			leftOptions.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			var usePhone = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(10) };
			// Row 3 exists only because a fourth RowDefinition is added just above; removing it
			// would place the switch in a row with no definition.
			Grid.SetRow(usePhone, 3);
			usePhone.Children.Add(new Label { HorizontalOptions = LayoutOptions.StartAndExpand, Style = (Style)FindStaticResource("TextStyleLight"), Text = Translate("Phone"), VerticalOptions = LayoutOptions.Center });
			var usePhoneSwitch = new Switch();
			// Registered in the same scope as the rest, so the name must not clash with the
			// earlier ones.
			RegisterTemplateName(nameScope, "UsePhoneSwitch", usePhoneSwitch);
			// Two-way by Switch default, so toggling writes straight into
			// CurrentUserSettings.UsePhone.
			usePhoneSwitch.SetBinding(Switch.IsToggledProperty, "CurrentUserSettings.UsePhone");
			usePhone.Children.Add(usePhoneSwitch);
			leftOptions.Children.Add(usePhone);

			mainStack.Children.Add(leftOptions);

			// Contact details column
			var detailsScrollView = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Inverted IsInSwitchSize: the whole details column, including the large add button,
			// disappears in switch size.
			detailsScrollView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInSwitchSize", converter: (IValueConverter)FindStaticResource("InverseBooleanConverter"), source: contactSettings));

			var detailsGrid = new Grid();

			biggAddContactButton.HeightRequest = 300;
			biggAddContactButton.HorizontalOptions = LayoutOptions.Center;
			// Inverse of the details panel: shown when no contact passes the CheckCurrentConverter
			// test.
			biggAddContactButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", converter: (IValueConverter)FindStaticResource("InverseBooleanConverter"), source: selectedContactDetails));
			biggAddContactButton.Style = (Style)FindStaticResource("ReactiveFirstAddButton");
			biggAddContactButton.SetBinding(ReactiveLayout.TapCommandProperty, "AddContactCommand");
			biggAddContactButton.Tapped += BiggAddContactButton_Tapped;
			biggAddContactButton.Text = Translate("AddContact");
			biggAddContactButton.VerticalOptions = LayoutOptions.Center;
			biggAddContactButton.WidthRequest = 400;
			detailsGrid.Children.Add(biggAddContactButton);

			selectedContactDetails.HorizontalOptions = LayoutOptions.Center;
			// The details panel's visibility is derived from the current contact through
			// CheckCurrentConverter. The two add buttons key off this value.
			selectedContactDetails.SetBinding(VisualElement.IsVisibleProperty, new Binding("CurrentUserSettings.CurrentUserContact", converter: (IValueConverter)FindStaticResource("CheckCurrentConverter")));
			selectedContactDetails.Spacing = 30;
			selectedContactDetails.VerticalOptions = LayoutOptions.Center;

			// CornerRadius 125 is half of the 250 by 250 size, which makes the frame a circle.
			var imageFrame = new Frame
			{
				Padding = new Thickness(0),
				BackgroundColor = (Color)FindStaticResource("EmptyImageLightTheme"),
				BorderColor = Color.LightGray,
				CornerRadius = 125,
				HeightRequest = 250,
				HorizontalOptions = LayoutOptions.Center,
				WidthRequest = 250
			};

			var contactImage = new Image { Aspect = Aspect.AspectFill };
			// The stored path is turned into an image source by GetProfileImageConverter with
			// "Contacts" as its parameter.
			contactImage.SetBinding(Image.SourceProperty, new Binding("CurrentUserSettings.CurrentUserContact.ContactImagePath", converter: (IValueConverter)FindStaticResource("GetProfileImageConverter"), converterParameter: "Contacts"));

			// When Source matches this value, the image is reduced to 150 by 150 inside the 250
			// frame instead of filling it.
			var defaultImageTrigger = new Trigger(typeof(Image))
			{
				Property = Image.SourceProperty,
				Value = "Images\\\\UtenteN.png"
			};
			defaultImageTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 150d });
			defaultImageTrigger.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 150d });
			contactImage.Triggers.Add(defaultImageTrigger);

			imageFrame.Content = contactImage;
			selectedContactDetails.Children.Add(imageFrame);

			var contactInfo = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				Spacing = 30
			};

			var contactName = new HeaderLayout();
			// Only the name binding states OneWay explicitly. Email and phone use the Title
			// property's default mode.
			contactName.SetBinding(HeaderLayout.TitleProperty, new Binding("CurrentUserSettings.CurrentUserContact.ContactName", BindingMode.OneWay));
			contactName.SetValue(HeaderLayout.ImageSourceProperty, "Images\\UtenteN.png");
			contactName.TitleStyle = (Style)FindStaticResource("TextStyleLight");
			contactInfo.Children.Add(contactName);

			var contactEmail = new HeaderLayout();
			contactEmail.SetBinding(HeaderLayout.TitleProperty, "CurrentUserSettings.CurrentUserContact.ContactEmailAddress");
			contactEmail.SetValue(HeaderLayout.ImageSourceProperty, "Images\\MailMiniN.png");
			contactEmail.TitleStyle = (Style)FindStaticResource("TextStyleLight");
			contactInfo.Children.Add(contactEmail);

			var contactPhone = new HeaderLayout();
			contactPhone.SetBinding(HeaderLayout.TitleProperty, "CurrentUserSettings.CurrentUserContact.ContactPhoneNumber");
			contactPhone.SetValue(HeaderLayout.ImageSourceProperty, "Images\\PhoneMiniN.png");
			contactPhone.TitleStyle = (Style)FindStaticResource("TextStyleLight");
			contactInfo.Children.Add(contactPhone);

			selectedContactDetails.Children.Add(contactInfo);

			var contactButtons = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal,
				Spacing = 10
			};

			editContactDetailsButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\EditMini.png"));
			editContactDetailsButton.Style = (Style)FindStaticResource("ReactivePopupDownButton");
			editContactDetailsButton.SetBinding(ReactiveLayout.TapCommandProperty, "EditContactCommand");
			// Edit receives the current contact as its command parameter. Delete below binds no
			// parameter and attaches no Tapped handler.
			editContactDetailsButton.SetBinding(ReactiveLayout.TapCommandParameterProperty, "CurrentUserSettings.CurrentUserContact");
			editContactDetailsButton.Tapped += EditContactDetailsButton_Tapped;
			editContactDetailsButton.Text = Translate("Edit");
			contactButtons.Children.Add(editContactDetailsButton);

			// Gives UI automation a fixed handle on the delete button.
			deleteContactButton.AutomationId = "DeleteContact";
			// Red fill and red hover colours set here outrank the same properties from
			// ReactivePopupDownButton.
			deleteContactButton.FillingColor = (Color)FindStaticResource("RedColor");
			deleteContactButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\BinMini.png"));
			deleteContactButton.MouseOverBorderColor = (Color)FindStaticResource("RedColor");
			deleteContactButton.MouseOverFillingColor = (Color)FindStaticResource("RedColor");
			deleteContactButton.Style = (Style)FindStaticResource("ReactivePopupDownButton");
			deleteContactButton.SetBinding(ReactiveLayout.TapCommandProperty, "DeleteContactCommand");
			deleteContactButton.Text = Translate("DeleteButton");
			contactButtons.Children.Add(deleteContactButton);

			selectedContactDetails.Children.Add(contactButtons);
			detailsGrid.Children.Add(selectedContactDetails);

			detailsScrollView.Content = detailsGrid;
			mainStack.Children.Add(detailsScrollView);

			mainGrid.Children.Add(mainStack);
			// The content is wrapped in mainGrid and then mainStack before reaching the DStack, so
			// the root has a single child.
			contactSettings.Children.Add(mainGrid);

			return contactSettings;
		}

		/// <summary>
		/// Registers the element under name and uses the name as StyleId only when none is set, so
		/// an existing StyleId is kept. Each name may be registered once per scope.
		/// </summary>
		private static void RegisterTemplateName(INameScope nameScope, string name, Element element)
		{
			nameScope.RegisterName(name, element);
			if (element.StyleId == null)
				element.StyleId = name;
		}

		/// <summary>
		/// Resolves a translation key by calling the markup extension directly with a null service
		/// provider and casting its result to string.
		/// </summary>
		private static string Translate(string key)
		{
			return (string)new TranslateExtension { Text = key }.ProvideValue(null);
		}
	}
}
