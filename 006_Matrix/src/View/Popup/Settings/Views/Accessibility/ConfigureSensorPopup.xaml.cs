using System;
using System.Linq;
using Matrix.Helpers;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup.Settings.Views.Accessibility
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigureSensorPopup : Matrix.View.Controls.MatrixPopup
    {
        AccessibilityButton sensor;
        public ConfigureSensorPopup (AccessibilityButton sensor)
		{
            this.sensor = sensor;

            // This must run before the constructor touches InputTypePicker or the radio group,
            // because those fields are only set here.
            InitializeComponent ();

            BindingContext = sensor;

            //Determine what Sensor type we are configuring
            if(sensor != null)
            {
                if(sensor.ButtonKeyValue == "MouseLeftButton" || sensor.ButtonKeyValue == "MouseRightButton")
                {
                    //Show the Mouse Layout
                    InputTypePicker.SelectedItem = "Mouse";
                    // The checkbox AutomationIds double as the stored key values, so a saved mouse
                    // sensor finds its checkbox by that id.
                    var button = this.MouseButtonsRadioButtonsGroup.RadioButtonsGroupItems?.FirstOrDefault(element => element.AutomationId == sensor.ButtonKeyValue);
                    if(button != null)
                        button.IsChecked = true;
                    // Mouse sensors skip key listening. Setting SelectedItem above also raises
                    // SelectedIndexChanged, which routes through managekeyListener.
                    return;
                }
            }
            startKeyListening();
        }

        void startKeyListening()
        {
            //Subscribe to the Keyboard Listener so we can set the Sensor to the value of the last key pressed
            MessagingCenter.Unsubscribe<IKeyboardListener, String>(this, "KeyboardListener");
            // Unsubscribing first keeps one handler per popup, since switching the picker back to
            // Keyboard calls this again.
            MessagingCenter.Subscribe<IKeyboardListener, String>(this, "KeyboardListener", (sender, args) => 
            {
                manageKey(args);
            });
            AppViewModel.App.StartListeningForKeyUp();

        }

        void stopKeyListening()
        {
            //UnSubscribe from KeyBoard Listener
            MessagingCenter.Unsubscribe<IKeyboardListener, String> (this, "KeyboardListener");
            // Stops the app-wide key-up listener so later keys no longer overwrite the sensor.
            AppViewModel.App.StopListeningForKeyUp();

        }

        void manageKey(string key)
        {
            if (sensor != null)
            {
                sensor.ButtonKeyValue = key;
            }
        }

        void managekeyListener()
        {
            if (InputTypePicker.SelectedItem == "Keyboard")
            {
                startKeyListening();
            }
            else
            {
                stopKeyListening();
            }
        }

        void InputTypePicker_SelectedIndexChanged (object sender, EventArgs e)
		{
            managekeyListener();
        }

        void DCheckBox_CheckChanged (object sender, CheckedChangedEventArgs e)
		{
            if(sender is Matrix.View.Controls.DCheckBox checkBox)
            {
                if (checkBox.IsChecked == false)
                {
                    //Reset the Sensor so we can chose another key
                    sensor.ButtonKeyValue = "";
                }
                else
                {
                    //Chose a key for the sensor
                    var key = checkBox.AutomationId;
                    // The AutomationId is stored as the key, so it must stay in step with the
                    // values checked in the constructor.
                    sensor.ButtonKeyValue = key;
                }
            }
        }

        void CancelReactiveLayout_Tapped (object sender, EventArgs e)
		{
            //Cancel the popup without saving or changes
            stopKeyListening();
            // A null result tells the caller nothing was configured.
            Dismiss(null);
        }

        void DoneReactiveLayout_Tapped (object sender, EventArgs e)
		{
            //Dismiss the popup and save our changes back to the main sensor
            stopKeyListening();
            // Returns the same instance that the key and checkbox handlers edited in place.
            Dismiss(sensor);
        }
    }
}
