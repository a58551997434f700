/*
 * Builds, in code, a hidden popup frame holding a horizontal row of three grid option buttons:
 * grid commands, background image and background color. LoadGridOptionsPopup creates the frame and
 * the row, registers names in a new name scope, then passes each button to its own Load method,
 * which sets image, spacing, style, translated text and tap commands. Commands come from bindings
 * whose sources are other named elements looked up through FindByName when the popup is built.
 */
using System.Collections.ObjectModel;
using Matrix.Helpers;
using Matrix.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : DisposableContent
    {
        private object LoadGridOptionsPopup()
        {
            var frame = new ThicknedFrame();
            var gridOptionsPopup = new StackLayout();
            var manageGridCommandsButton = new ReactiveLayout();
            var backgroundImageButton = new ReactiveLayout();
            var gridBackColorButton = new ReactiveLayout();

            // The scope is attached to the frame, so these names resolve within the popup's own
            // tree.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(frame, nameScope);
            RegisterTemplateName(nameScope, "GridOptionsPopup", gridOptionsPopup);
            RegisterTemplateName(nameScope, "ManageGridCommandsButton", manageGridCommandsButton);
            RegisterTemplateName(nameScope, "GridBackColorButton", gridBackColorButton);

            frame.Style = FindStyle("PopupThicknedFrameBase");

            gridOptionsPopup.Orientation = StackOrientation.Horizontal;
            // Hidden by default; the trigger below sets it true only while the bar popup's
            // SenderName equals "GridOptionsButton", and the default returns once it differs.
            gridOptionsPopup.IsVisible = false;

            // Visible only when opened from the grid options button
            var visibleTrigger = new DataTrigger(typeof(StackLayout))
            {
                Binding = new Binding("SenderName", source: FindByName("UpButtonsBarPopups")),
                Value = "GridOptionsButton"
            };
            visibleTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            gridOptionsPopup.Triggers.Add(visibleTrigger);

            LoadManageGridCommandsButton(manageGridCommandsButton);
            gridOptionsPopup.Children.Add(manageGridCommandsButton);

            LoadBackgroundImageButton(backgroundImageButton);
            gridOptionsPopup.Children.Add(backgroundImageButton);

            LoadGridBackColorControl(gridBackColorButton);
            gridOptionsPopup.Children.Add(gridBackColorButton);

            // The row is assigned through ContentTemplateProperty rather than as direct content.
            frame.SetValue(ThicknedFrame.ContentTemplateProperty, gridOptionsPopup);
            return frame;
        }

        private void LoadManageGridCommandsButton(ReactiveLayout manageGridCommandsButton)
        {
            // Image
            manageGridCommandsButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\Commands.png"));
            manageGridCommandsButton.SetValue(ReactiveLayout.ItemsSpacingProperty, 3d);

            manageGridCommandsButton.Style = FindStyle("ReactiveSecondarySquaredButton");

            // Text
            manageGridCommandsButton.Text = Translate("GridPlugins");

            // Taps
            var openCommand = new NewCommand();
            // Opens the free popup whose OpenCommand is exposed by the element named "FreePopups".
            openCommand.SetBinding(NewCommand.CommandProperty, new Binding("OpenCommand", source: FindByName("FreePopups")));
            // Path "." binds the parameter to the button itself, so the opened popup receives the
            // tapped button.
            openCommand.SetBinding(NewCommand.CommandParameterProperty, new Binding(".", source: manageGridCommandsButton));
            TapCommandsOf(manageGridCommandsButton).Add(openCommand);

            // Added to the same list after the open command, so one tap also closes the bar popup.
            var closeCommand = new NewCommand();
            closeCommand.SetBinding(NewCommand.CommandProperty, new Binding("CloseCommand", source: FindByName("UpButtonsBarPopups")));
            TapCommandsOf(manageGridCommandsButton).Add(closeCommand);
        }

        private void LoadBackgroundImageButton(ReactiveLayout backgroundImageButton)
        {
            backgroundImageButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\Image.png"));
            backgroundImageButton.SetValue(ReactiveLayout.ItemsSpacingProperty, 3d);

            backgroundImageButton.Style = FindStyle("ReactiveSecondarySquaredButton");

            // Bound through BindingContext, so the command follows whatever context
            // "GridWorkingArea" currently has.
            backgroundImageButton.SetBinding(ReactiveLayout.TapCommandProperty,
                new Binding("BindingContext.OpenBackgroundImagePopupCommand", source: FindByName("GridWorkingArea")));

            backgroundImageButton.Text = Translate("BackgroundImage");
        }

        private void LoadGridBackColorControl(ReactiveLayout gridBackColorButton)
        {
            gridBackColorButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\Personalizza.png"));
            gridBackColorButton.SetValue(ReactiveLayout.ItemsSpacingProperty, 3d);

            gridBackColorButton.Style = FindStyle("ReactiveSecondarySquaredButton");

            // The single TapCommand closes the bar popup, while the list entry below opens the
            // color picker.
            gridBackColorButton.SetBinding(ReactiveLayout.TapCommandProperty,
                new Binding("CloseCommand", source: FindByName("UpButtonsBarPopups")));

            gridBackColorButton.Text = Translate("BackgroundColor");

            var openColorPicker = new NewCommand();
            openColorPicker.SetBinding(NewCommand.CommandProperty, new Binding("OpenCommand", source: FindByName("ColorPickerPopup")));
            // A fixed value, not a binding: the "GridOptionsButton" element is looked up once,
            // here.
            openColorPicker.SetValue(NewCommand.CommandParameterProperty, FindByName("GridOptionsButton"));
            TapCommandsOf(gridBackColorButton).Add(openColorPicker);
        }

        private static Collection<NewCommand> TapCommandsOf(ReactiveLayout button)
        {
            // Returns the button's own list object, so Add on the result changes the commands the
            // button runs.
            return (Collection<NewCommand>)button.GetValue(ReactiveLayout.TapCommandsListProperty);
        }

        private static void RegisterTemplateName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            // An existing StyleId is kept; only a null one takes the registered name.
            if (element.StyleId == null)
                element.StyleId = name;
        }

        private static string Translate(string key)
        {
            // Runs the translate markup extension directly with no service provider and casts its
            // value to string, e.g. key "GridPlugins" yields its translated label.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
