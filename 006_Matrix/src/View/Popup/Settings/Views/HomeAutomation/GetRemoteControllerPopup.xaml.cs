/*
 * Lets the user capture, type, test-send and save the infrared code of the selected button on a
 * remote control. Capture starts when the acquisition popup opens or its layout is tapped, and a
 * captured code is written into the code entry. The entry's text and each capture outcome set an
 * automation id on the acquisition view. Only the USB-UIRT emitter does anything; other emitter
 * types capture and send nothing. Done stores the entry text in the selected button and dismisses
 * with the remote, while Cancel dismisses with null.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup.Settings.Views.HomeAutomation {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GetRemoteControllerPopup {
		string irAcquisitionViewAutomationId;
		/// <summary>
		/// Writes through to IrAcquisitionView.ClassId only when the value changes.
		/// </summary>
		protected string IrAcquisitionViewAutomationId {
			get => irAcquisitionViewAutomationId;
			set {
				if (irAcquisitionViewAutomationId == value)
					return;

				irAcquisitionViewAutomationId = value;
				IrAcquisitionView.ClassId = value;
			}
		}

		RemoteControl remoteController { get; }

		string acquisitioStartedId { get; } = "Started";
		string acquisitionCompletedId { get; } = "Completed";
		string acquisitionErrorId { get; } = "Error";

		public GetRemoteControllerPopup(RemoteControl remoteController) {
			this.remoteController = remoteController;

			InitializeComponent();
			// A button's tile; the selected one also has its test and configure buttons.
			RemoteControllerButtons.ItemTemplate = CreateRemoteControllerButtonTemplate();
			RemoteControllerButtons.SelectedItemTemplate = new DataTemplate(LoadDataTemplate);

			BindingContext = remoteController;
		}

		/// <summary>
		/// Returns quietly for a null key or an empty code. Only InvalidOperationException is
		/// caught and shown as an alert; any other exception leaves this async void method.
		/// </summary>
		async void testIrCode(GenericDeviceItem remoteKey) {

			if (remoteKey == null)
				return;

			try {
				var code = remoteKey?.Code;
				if ( code?.Length > 0 ) {

					switch ( remoteController?.Emitter?.EmitterType ) {

						case EmittersEnum.UsbUirt:
							if ( await ConsoleLinker.Instance.CheckUirtPresenceAsync() )
								await ConsoleLinker.Instance.TransmitIrCodeAsync(code);
							break;

						case EmittersEnum.GeekLinkGt1:
							break;

						default:
							break;
					}
				}
			} catch ( Exception ex ) when ( ex is InvalidOperationException ) {
				System.Diagnostics.Debug.WriteLine($"Exception catched on {nameof(GetRemoteControllerPopup)}.{nameof(testIrCode)}(...): {ex.Message}");

				await ExtensionCommand.CallAsync<string>(Commands.DisplayAlert, $"WARNING"
															+ $"Invalid operation detected:"
															+ $" {ex.Message}", "OK", null, new string[0]);
			}
		}

		void TestIrCodeReactiveLayout_Tapped(object sender, EventArgs e) {
			var remoteKey = (sender as Element)?.BindingContext as GenericDeviceItem;

			if ( remoteKey != null )
				testIrCode(remoteKey);
		}

		/// <summary>
		/// Yields "" for any emitter other than UsbUirt and after any exception, so callers treat
		/// blank as failure.
		/// </summary>
		async Task<string> acquireIrCode() {
			var acquiredCode = "";

			try {
				switch ( remoteController?.Emitter?.EmitterType ) {

					case EmittersEnum.UsbUirt:
						acquiredCode = await ConsoleLinker.Instance.AcquireIrCodeAsync();
						break;

					case EmittersEnum.GeekLinkGt1:
						break;

					default:
						break;
				}
			} catch ( Exception ex ) {
				acquiredCode = "";
				System.Diagnostics.Debug.WriteLine($"Exception catched on {nameof(GetRemoteControllerPopup)}.{nameof(acquireIrCode)}(): {ex.Message}");
			}

			return acquiredCode;
		}

		/// <summary>
		/// The markers are skipped only when the entry text is exactly empty; a null text gives
		/// null != 0, which is true, so they are set. On success, writing the text fires
		/// IrCodeEntry_TextChanged, which sets Completed again, and the setter ignores the repeat.
		/// </summary>
		async void startIrAcquisition() {
			try {
				if (IrCodeEntry.Text?.Length != 0)
					IrAcquisitionViewAutomationId = acquisitioStartedId;

				var acquiredCode = await acquireIrCode();

				if ( String.IsNullOrWhiteSpace(acquiredCode) ) {

					if (IrCodeEntry.Text?.Length != 0)
						IrAcquisitionViewAutomationId = acquisitionErrorId;

				} else {
					if (IrCodeEntry.Text?.Length != 0)
						IrAcquisitionViewAutomationId = acquisitionCompletedId;

					IrCodeEntry.Text = acquiredCode;
				}
			} catch ( Exception ex ) {
				System.Diagnostics.Debug.WriteLine($"Exception catched on {nameof(GetRemoteControllerPopup)}.{nameof(startIrAcquisition)}(): {ex.Message}");
			}
		}

		void IrCodeAcquisitionPopup_Opened(object sender, EventArgs e) {
			startIrAcquisition();
		}

		void ReactiveLayout_Tapped(object sender, EventArgs e) {
			startIrAcquisition();
		}

		void CancelReactiveLayout_Tapped(object sender, EventArgs e) {
			Dismiss(null);
		}

		void DoneReactiveLayout_Tapped(object sender, EventArgs e) {
			// The entry text is stored even when it is empty.
			var remoteButton = (GenericDeviceItem)RemoteControllerButtons.SelectedItem;

			if ( remoteButton != null )
				remoteButton.Code = IrCodeEntry.Text;

			Dismiss(remoteController);
		}

		void IrCodeEntry_TextChanged(object sender, TextChangedEventArgs e) {
			// Non-empty text marks Completed; empty or null text marks Started.
			if ( e.NewTextValue?.Length > 0 )
				IrAcquisitionViewAutomationId = acquisitionCompletedId;
			else
				IrAcquisitionViewAutomationId = acquisitioStartedId;
		}
	}
}
