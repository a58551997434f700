/*
 * Connects this app to a companion desktop console process over an app service connection, so the
 * app can do desktop work it cannot do itself. Outgoing requests go through SendConnection: each
 * builds a ValueSet whose "action" key names the command, and SendConnection sends one message at
 * a time. Many callers discard the returned task, so those calls run fire-and-forget. Incoming
 * messages arrive in MessageReceived, which switches on the "data" key. It raises events such as
 * CalibrationEvent and PupilsDataChanged, updates user settings or the phone-call helper, and
 * forwards gaze coordinates to GazeInputManager. The window geometry stored by
 * SetMatrixWindowSizeAndPosition is read later by IsInsideUWP and AdaptSize. Before any send can
 * complete, Connection must be assigned from outside this class.
 */
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Background;
using Windows.ApplicationModel.AppService;
using Windows.Devices.Enumeration;
using Windows.Foundation.Collections;
using Windows.Graphics.Display;
using Windows.Media.Capture;
using Xamarin.Forms;
using Windows.Management.Deployment;
using Matrix.Shared.Services;
using Matrix.Shared.Services.Utility;
using Matrix.Shared.ViewModels.Views;
using Matrix.View.Popup.WaitingPopups;
using Application = Xamarin.Forms.Application;
using Matrix.Helpers;

namespace Matrix.Shared.Utility
{
	/// <summary>
	/// Single shared instance, created lazily through Instance; the constructor is private, so
	/// every caller reaches the console through the same connection and semaphore.
	/// </summary>
	public class ConsoleLinker
	{
		/// <summary>
		/// Not read or written by any method of this class; it is a public slot kept alongside
		/// Connection for the code that accepts the app service.
		/// </summary>
		public BackgroundTaskDeferral AppServiceDeferral = null;

		private static ConsoleLinker _instance = null;
		/// <summary>
		/// Stays null until it is assigned from outside this class; AwaitConnection, SendConnection
		/// and TryExecuteAsync all loop until it is non-null.
		/// </summary>
		public AppServiceConnection Connection = null;

		Windows.UI.Input.Preview.Injection.InputInjector deviceInputInjector = null;

		/// <summary>
		/// Initial and maximum count of 1, so only one holder at a time. AwaitConnection and each
		/// SendConnection call take it in turn, so no two requests are in flight on the connection
		/// at once.
		/// </summary>
		private readonly System.Threading.SemaphoreSlim connectionSemaphore;

		private ConsoleLinker()
		{
			// Instance also assigns the result of the constructor to _instance, so both
			// assignments store the same object.
			_instance = this;
			deviceInputInjector = Windows.UI.Input.Preview.Injection.InputInjector.TryCreate();

			connectionSemaphore = new(1, 1);

		}
		public static ConsoleLinker Instance
		{
			get
			{
				// The first access creates the instance; later accesses return the stored one.
				return _instance ??= new ConsoleLinker();
			}
		}
		public bool IsForeground = false;
		public bool EyeTrackerActivated = false;
		/// <summary>
		/// Resolved from the container on every access rather than cached, so reads always see the
		/// settings of whichever user is current at that moment.
		/// </summary>
		private UserSettings _userSettings => App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;


		public int CurrentEyeTrackerGain => _userSettings.OcularParameters.Gain;
		/// <summary>
		/// Matrix window geometry as last sent by SetMatrixWindowSizeAndPosition, truncated to int;
		/// IsInsideUWP and AdaptSize compute rectangles from these four values.
		/// </summary>
		public int MatrixHeight { get; set; }
		public int MatrixWidth { get; set; }
		public int MatrixOffsetY { get; set; }
		public int MatrixOffsetX { get; set; }
		/// <summary>
		/// The calibrationMove handler spins until this is true before replying. With the default
		/// of true there is no wait, unless a CalibrationEvent subscriber sets it to false and
		/// later back to true.
		/// </summary>
		public bool IsCalibTargetTranslationDone { get; set; } = true;

		bool isPenInitialized = true;



		public event EventHandler<bool> WA_AddAttachmentResultEvent;
		public event EventHandler AppServiceDisconnected;
		public event EventHandler<AppServiceTriggerDetails> AppServiceConnected;
		public event EventHandler<object> ArasaacInstallationEvent;
		/// <summary>
		/// The payload shape depends on the message. A calibrationMove gives (System.Drawing.Point
		/// target, bool isFirstTarget); calibrationDone gives (true, List of ratings and results);
		/// calibrationTargetDone gives ("targetDone", null). Subscribers must check the types
		/// before casting.
		/// </summary>
		public event EventHandler<Tuple<object, object>> CalibrationEvent;

		public event EventHandler ClickSimulationEnded;

		/// <summary>
		/// Static, so subscribers need no instance reference; it is raised once per "pupils"
		/// message with the values that arrived.
		/// </summary>
		public static event Action<PupilsData> PupilsDataChanged;

		/// <summary>
		/// Static events with a null sender, raised only through the two Invoke methods below.
		/// </summary>
		public static event EventHandler MessageDialogOpening;
		public static event EventHandler MessageDialogClosed;

		public static void InvokeMessageDialogOpening()
		{
			MessageDialogOpening?.Invoke(null, EventArgs.Empty);
		}

		public static void InvokeMessageDialogClosed()
		{
			MessageDialogClosed?.Invoke(null, EventArgs.Empty);
		}

		/// <summary>
		/// Each field is filled only when its key is present in the message, so a missing key
		/// leaves false or 0.
		/// </summary>
		public struct PupilsData
		{
			public bool leftPupilPresent;
			public bool rightPupilPresent;
			public float leftPupilX;
			public float leftPupilY;
			public float rightPupilX;
			public float rightPupilY;
			public float ScreenDistance;
		}

		/// <summary>
		/// Set to true when a coordinates message carries x_UWP and to false when it carries
		/// no_UWP; no method in this class reads it.
		/// </summary>
		private bool _isInsideUWP { get; set; }
		private bool isSetCursorPos = true;


		/// <summary>
		/// Recomputed in SetMatrixWindowSizeAndPosition as 32 scaled by dpi/96 in integer
		/// arithmetic. At 120 dpi that gives 32*120/96 = 40, the same as this default; at 144 dpi
		/// it gives 48.
		/// </summary>
		public int TitleBarHeight = 40;

		/// <summary>
		/// Holds the semaphore while it polls, so any SendConnection calls made meanwhile queue
		/// behind it. Task.Yield lets the calling context keep running between checks instead of
		/// blocking a thread.
		/// </summary>
		public async Task AwaitConnection()
		{
			await connectionSemaphore.WaitAsync();
			while (Connection == null)
			{
				await Task.Yield();
			}
			connectionSemaphore.Release();
		}

		/// <summary>
		/// Takes the semaphore, waits for Connection, sends, and returns the console's reply. The
		/// finally block releases the semaphore even when SendMessageAsync throws, so later sends
		/// are not blocked.
		/// </summary>
		private async Task<AppServiceResponse> SendConnection(ValueSet vs)
		{
			await connectionSemaphore.WaitAsync();
			try
			{
				while (Connection == null)
				{
					await Task.Yield();
				}

				if (Connection == null) return null;
				AppServiceResponse response = await Connection.SendMessageAsync(vs);
				return response;
			}
			finally
			{
				connectionSemaphore.Release();
			}
		}
		/// <summary>
		/// The app argument is not used; subscribers receive this instance as sender and the
		/// trigger details as the event data.
		/// </summary>
		public void InvokeConnected(Object app, AppServiceTriggerDetails taskInstanceTriggerDetails)
		{
			AppServiceConnected?.Invoke(this, taskInstanceTriggerDetails);
		}
		/// <summary>
		/// The app argument is not used; the event is raised with a null EventArgs.
		/// </summary>
		public void InvokeDisconnected(Object app)
		{
			AppServiceDisconnected?.Invoke(this, null);
		}


		/// <summary>
		/// Used to execute any function after the app service connection is established.
		/// </summary>
		public async Task<object> TryExecuteAsync(Func<Task<object>> func)
		{
			// The wait and func run on a thread-pool thread, where the empty loop spins until
			// Connection is set. Any exception from the wait or from func is caught here, its
			// message is written to the console, and the method returns null.
			try
			{
				var ret = await Task.Run(async () =>
				{
					while (Connection == null)
					{
					}
					return await func();
				});

				return ret;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return null;
			}
		}

		/// <summary>
		/// The target count comes from the current user settings. The calibrationDone handler later
		/// reads exactly that many result points from the reply, so the setting must not change
		/// between start and completion. The send is not awaited.
		/// </summary>
		public void StartCalibration()
		{
			ValueSet vs = new()
			{
				{ "action", "StartCalibration" },
				{ "tn", _userSettings.OcularParameters.TargetNumber },
				{ "td", 0 }
			};

			// Fire-and-forget: progress comes back later as calibrationMove, calibrationTargetDone
			// and calibrationDone messages handled in MessageReceived.
			SendConnection(vs);
		}

		/// <summary>
		/// Asks the console to end calibration; the send is not awaited.
		/// </summary>
		internal void StopCalibration()
		{
			ValueSet vs = new()
			{
				{ "action", "stopCalib" }
			};

			SendConnection(vs);
		}

		#region Instances/Calls

		#region Device connection and empty calls


		/// <summary>
		/// Entry point for messages pushed by the console. Messages without a "data" key are
		/// ignored. A missing required key or a wrong type in any case throws inside the try; the
		/// catch only logs it, so the rest of that message is dropped. Of the cases shown, only
		/// calibrationMove sends a response.
		/// </summary>
		public async void MessageReceived(AppServiceConnection sender, AppServiceRequestReceivedEventArgs args)
		{
			if (args.Request.Message.ContainsKey("data"))
			{
				try
				{
					switch (args.Request.Message["data"] as string)
					{
						// Every pupil key is optional; the struct goes out to subscribers even
						// when no keys are present.
						case "pupils":
							// Eye Pupils

							#region Pupils

							var presentPupilValues = new PupilsData();
							if (args.Request.Message.ContainsKey("leftPupilPresent"))
							{
								presentPupilValues.leftPupilPresent = (bool)args.Request.Message["leftPupilPresent"];
							}
							if (args.Request.Message.ContainsKey("leftPupilX"))
							{
								presentPupilValues.leftPupilX = (float)args.Request.Message["leftPupilX"];
							}
							if (args.Request.Message.ContainsKey("leftPupilY"))
							{
								presentPupilValues.leftPupilY = (float)args.Request.Message["leftPupilY"];
							}
							if (args.Request.Message.ContainsKey("rightPupilPresent"))
							{
								presentPupilValues.rightPupilPresent = (bool)args.Request.Message["rightPupilPresent"];
							}
							if (args.Request.Message.ContainsKey("rightPupilX"))
							{
								presentPupilValues.rightPupilX = (float)args.Request.Message["rightPupilX"];
							}
							if (args.Request.Message.ContainsKey("rightPupilY"))
							{
								presentPupilValues.rightPupilY = (float)args.Request.Message["rightPupilY"];
							}
							if (args.Request.Message.ContainsKey("ScreenDistance"))
							{
								presentPupilValues.ScreenDistance = (float)args.Request.Message["ScreenDistance"];
							}

							PupilsDataChanged?.Invoke(presentPupilValues);
							#endregion

							break;
						case "calibrationMove":

							#region Calibration Move

							// targetX and targetY are required; if either is missing or is not an
							// int, the cast throws and the catch below skips the event and the
							// reply.
							var targetPosition = new System.Drawing.Point((int)args.Request.Message["targetX"], (int)args.Request.Message["targetY"]);
							bool isFirstTarget = false;

							if (args.Request.Message.ContainsKey("firstTarget"))
							{
								isFirstTarget = (bool)args.Request.Message["firstTarget"];
							}

							// Subscribers are expected to move the on-screen target and clear and
							// later set IsCalibTargetTranslationDone; the loop below holds this
							// handler until that flag is true.
							CalibrationEvent?.Invoke(this, new Tuple<object, object>(targetPosition, isFirstTarget));

							// The next statement blocks. It waits for the real UWP GUI to complete the translation.
							do
								; while (!IsCalibTargetTranslationDone);
							// And only then this response is sent back to the win32 console side.
							await args.Request.SendResponseAsync(new ValueSet() { { "status", true } });

							#endregion

							break;

						case "calibrationDone":

							// Calibration DATA

							#region Calibration Done
							var globalRanting = args.Request.Message["globalRating"];
							var lrating = args.Request.Message["lRating"];
							var rrating = args.Request.Message["rRating"];
							// The first three entries are always the global, left and right
							// ratings; one CalibrationDataResults per target follows. For
							// TargetNumber 5 the list has 8 entries, and the loop reads keys
							// coordinatePoint0X through coordinatePoint4X.
							var list = new List<object>() { globalRanting, lrating, rrating };

							// The loop bound comes from local settings, not from the message; if
							// the console sent fewer points, the first missing key throws and no
							// calibrationDone event is raised.
							for (int i = 0; i < _userSettings.OcularParameters.TargetNumber; i++)
							{
								CalibrationDataResults res = new CalibrationDataResults();

								// For i = 2 the format yields the key "coordinatePoint2X"; result
								// keys follow the same pattern, such as "resultPoint2LeftEyeX".
								int xPointCoo = (int)args.Request.Message[string.Format("coordinatePoint{0}X", i)];
								int yPointCoo = (int)args.Request.Message[string.Format("coordinatePoint{0}Y", i)];
								res.ScreenCoordinates = new Point(xPointCoo, yPointCoo);

								double resultLeft = (double)args.Request.Message[string.Format("resultPoint{0}ResultLeft", i)];
								res.ResultLeft = resultLeft;

								double resultRight = (double)args.Request.Message[string.Format("resultPoint{0}ResultRight", i)];
								res.ResultRight = resultRight;

								xPointCoo = (int)args.Request.Message[string.Format("resultPoint{0}LeftEyeX", i)];
								yPointCoo = (int)args.Request.Message[string.Format("resultPoint{0}LeftEyeY", i)];

								res.ResultantPointLeft = new Point(xPointCoo, yPointCoo);

								xPointCoo = (int)args.Request.Message[string.Format("resultPoint{0}RightEyeX", i)];
								yPointCoo = (int)args.Request.Message[string.Format("resultPoint{0}RightEyeY", i)];

								res.ResultantPointRight = new Point(xPointCoo, yPointCoo);

								list.Add(res);
							}

							// A bool true in Item1 tells subscribers that this payload holds the
							// final results and not a target position.
							CalibrationEvent?.Invoke(this, new Tuple<object, object>(true, list));
							#endregion

							break;

						case "calibrationTargetDone":

							// A calibration new target event

							#region Target done event
							CalibrationEvent?.Invoke(this, new Tuple<object, object>("targetDone", null));
							#endregion

							break;

						case "incorrectTrackerCode":

							// The tracker is marked inactive before the alert, so
							// RestartEyeTracker will not try to stop it first.
							EyeTrackerActivated = false;

							#region Incorrect Code Message
							// The text comes from the localized resource via the app-wide
							// TranslateConverter, looked up by key.
							string msg = (Application.Current.Resources["TranslateConverter"] as TranslateConverter).Convert("IncorrectTrackerCode", null, null, null).ToString();
							await MainPage.DisplayAlert("Eyetracker", msg, "Ok");
							#endregion

							break;

						case "learningProgress":

							#region Calibration learning over
							// All three values are required ints and are stored as strings in the
							// current user settings.
							int prog = (int)args.Request.Message["prog"];
							int freq = (int)args.Request.Message["freq"];
							int qual = (int)args.Request.Message["qual"];

							_userSettings.Progress = prog.ToString();
							_userSettings.Frequency = freq.ToString();
							_userSettings.Quality = qual.ToString();
							#endregion

							break;

						case "AppExited":

							#region AppExited
							// Exit code 0 reports success to the installation event subscribers;
							// any other code shows an alert with that code and then reports
							// failure.
							int exitCode = (int)args.Request.Message["exitCode"];

							if (exitCode == 0)
							{
								ArasaacInstallationEvent?.Invoke(this, true);
							}
							else
							{
								await MainPage.DisplayAlert("Error " + exitCode, "Arasaac not downloaded", "Ok");
								ArasaacInstallationEvent?.Invoke(this, false);
							}
							#endregion

							break;
						case "simulatedClick":

							// Lets waiting code know that the console has finished a simulated
							// click.
							ClickSimulationEnded?.Invoke(this, EventArgs.Empty);

							break;
						case "UpdateApplicationState":

							// Event to update the App State when changed in to the Console App Matrix.cs

							#region AppStateChanged
							string newAppState = (string)args.Request.Message["newAppState"];

							while (AppViewModel.App == null || AppViewModel.App.PlayerService == null || AppViewModel.App.PlayerService.CurrentPhoneCallsHelper == null) ;

							// The busy-wait just above holds this handler until the player service
							// and its phone-calls helper exist, so early messages are not lost but
							// are delayed. The same pattern repeats in the phone cases below.
							AppViewModel.App.PlayerService.CurrentPhoneCallsHelper?.UpdateApplicationState(newAppState);
							#endregion

							break;
						case "UpdatePhoneState":

							// Event to update the phone state when the phone state changed in to the Console App Matrix.cs
							#region PhoneCallChanged
							string newState = (string)args.Request.Message["newState"];

							while (AppViewModel.App == null || AppViewModel.App.PlayerService == null || AppViewModel.App.PlayerService.CurrentPhoneCallsHelper == null) ;

							// Forwards the new phone state string unchanged to the phone-calls
							// helper.
							AppViewModel.App.PlayerService.CurrentPhoneCallsHelper?.UpdatePhoneState(newState);
							#endregion

							break; 

						case "UpdatePhoneActionState":

							// Event to update the phone Action State when the phone state changed in to the Console App Matrix.cs

							#region PhoneActionStateChanged
							string newActionState = (string)args.Request.Message["newActionState"];

							while (AppViewModel.App == null || AppViewModel.App.PlayerService == null || AppViewModel.App.PlayerService.CurrentPhoneCallsHelper == null) ;

							// Forwards the new phone action state string unchanged.
							AppViewModel.App.PlayerService.CurrentPhoneCallsHelper?.UpdatePhoneActionState(newActionState);
							#endregion

							break;
						case "UpdateActiveNumber":


							#region UpdateActiveNumber
							string newActiveNumber = (string)args.Request.Message["newActiveNumber"];

							while (AppViewModel.App == null || AppViewModel.App.PlayerService == null || AppViewModel.App.PlayerService.CurrentPhoneCallsHelper == null) ;

							// Forwards the number that is now active in the call.
							AppViewModel.App.PlayerService.CurrentPhoneCallsHelper?.UpdateActiveNumber(newActiveNumber);
							#endregion

							break;
						case "UpdateActiveContactLabel":

							#region UpdateActiveContactLabel
							string newActiveContactLabel = (string)args.Request.Message["newActiveContactLabel"];

							while (AppViewModel.App == null || AppViewModel.App.PlayerService == null || AppViewModel.App.PlayerService.CurrentPhoneCallsHelper == null) ;

							// Forwards the contact label to show for the active call.
							AppViewModel.App.PlayerService.CurrentPhoneCallsHelper?.UpdateActiveContactLabel(newActiveContactLabel);
							#endregion

							break;

						case "UpdateNumberToCallOnConnect":

							#region UpdateNumberToCallOnConnect
							string newNumberToCallPending = (string)args.Request.Message["newNumberToCallPending"];

							while (AppViewModel.App == null || AppViewModel.App.PlayerService == null || AppViewModel.App.PlayerService.CurrentPhoneCallsHelper == null) ;

							// Forwards the number to dial once the phone link connects.
							AppViewModel.App.PlayerService.CurrentPhoneCallsHelper?.UpdateNumberToCallOnConnect(newNumberToCallPending);
							#endregion

							break;

						case "MillMouseRunningStatus":


							#region MillMouseRunningStatus
							// Stores the status in a static flag; it is not stored on this
							// instance.
							MillMouseStatusProvider.MillMouseStarted = (bool)args.Request.Message["status"];
							#endregion

							break;

						case "SetFullscreen":

							#region SetFullscreen
							// Resolved through DependencyService on each message, so the platform
							// page manager does the work.
							DependencyService.Get<IPageManager>().SetFullScreenView();
							#endregion
							break;

						case "ShowLoadingPopupIntelligaze":
							// Popups are UI objects, so creation and display are marshalled to the
							// main thread, and the handler awaits the popup call. The three
							// localized start messages are passed to LoadingPopup.
							await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(async () =>
							{
								TranslateConverter translateConverter = Application.Current.Resources["TranslateConverter"] as TranslateConverter;
								List<string> messages = new()
								{
										translateConverter.Convert("IntelligazeDriverStartMessage1", null, null, null).ToString(),
										translateConverter.Convert("IntelligazeDriverStartMessage2", null, null, null).ToString(),
										translateConverter.Convert("IntelligazeDriverStartMessage3", null, null, null).ToString()
								};
								await App.Container.Resolve<INavigationService>().ShowRGPopupAsync<LoadingPopup>(new LoadingPopup(messages, 5f, "", ""));
							});
							break;
						case "CloseLoadingPopupIntelligaze":
							// Closes the topmost popup, which is assumed to be the loading popup
							// opened by the previous case.
							await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(async () =>
							{
								await App.Container.Resolve<INavigationService>().PopRGPopupAsync();
							});
							break;
						// Carries an optional camera frame and the gaze position; the frame is
						// stored even when the gaze part is skipped afterwards.
						case "coordinates":

							if (args.Request.Message.ContainsKey("img"))
							{
								var baseString = (string)args.Request.Message["img"];
								var yOffset = (int)args.Request.Message["roi_y"];
								var imgWidth = (int)args.Request.Message["frame_width"];

								// The literal "empty" produces a zero-length array; any other
								// string is decoded as Base64, and a malformed one throws into the
								// catch below.
								byte[] bytes = baseString != "empty"
									? Convert.FromBase64String(baseString)
									: new byte[] { };

								AppViewModel.App.DMonitorBytesImage = bytes;
								AppViewModel.App.DMonitorYOffset = yOffset;
							}

							// from console app Matrix.cs in
							if (!AppViewModel.App.IsPlayer || AppViewModel.App.IsSettingsOpenedFromPlayer) break;

							// Differ between UWP Window or Eyetracker Coordinates
							var pen = new Point(0, 0);
							// An x_UWP key means the console reports the gaze inside this app's
							// window. no_UWP means it is outside. If a message has neither key,
							// gaze state is left unchanged.
							if (args.Request.Message.ContainsKey("x_UWP"))
							{
								_isInsideUWP = true;

								// Only with the Sensor tracking-click option does this await a
								// foreground-and-click round trip before the coordinates are used.
								if (_userSettings.OcularParameters.TrackingClick == OcularSelection.Sensor)
								{
									// Click sensor on Windows move the Matrix window to the taskbar and triggers a maximize event, so we need to reset its position before calling GetCursorPos
									await SetMatrixInForegroundUsingClick(true);
								}

								pen = new Point((int)args.Request.Message["x_UWP"], (int)args.Request.Message["y_UWP"]);
								// The point (0,0) is treated as no position. Points over the
								// visible DBrowser area are not passed on, so the gaze pointer
								// does not act inside that control.
								if (!(pen.X == 0 && pen.Y == 0) && !UnderThisControl(pen, "DBrowser"))
								{
									// at this point pen is in screen pixels form
									GazeInputManager.Instance.SetGazeCoordinates(pen);
								}
							}
							else if (args.Request.Message.ContainsKey("no_UWP"))
							{
								// Uninitializing the pen only when it is initialized keeps
								// repeated no_UWP messages from repeating the teardown.
								_isInsideUWP = false;
								// Useful for when the intelliGAZE panel is hidden
								// and the eye tracker coordinate is outside the screen -> the mouse simulate a zones scrolling
								if (GazeInputManager.Instance.IsPenInitialized)
								{
									GazeInputManager.Instance.UninitializePen();
								}
							}
							break;
						default:
							break;
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message.ToString() + "\t" + ex.StackTrace.ToString());

				}
			}
		}
		#endregion End Message Received

		/// <summary>
		/// Only "DBrowser" is recognised; any other name returns false. The point arrives in screen
		/// pixels and is scaled by 96/dpi before it is compared with the control's offset and size.
		/// At 144 dpi the point (300,150) becomes (200,100).
		/// </summary>
		private bool UnderThisControl(Point penCoordinates, string controlName)
		{
			switch (controlName)
			{
				case "DBrowser":

					// A zero size means the control has not reported a layout, so nothing counts
					// as under it.
					if (AppViewModel.App.DBrowserSize != Xamarin.Forms.Size.Zero)
					{
						var factor = 96.0 / AppViewModel.CurrentDpi;
						var mousePoint = new Point(penCoordinates.X * factor, penCoordinates.Y * factor);

						var right = AppViewModel.App.DBrowserOffset.X + AppViewModel.App.DBrowserSize.Width;
						var left = AppViewModel.App.DBrowserOffset.X;
						var up = AppViewModel.App.DBrowserOffset.Y;
						var bottom = AppViewModel.App.DBrowserOffset.Y + AppViewModel.App.DBrowserSize.Height;

						return IsInsideThisArea(mousePoint, right, left, up, bottom);
					}
					else
					{
						return false;
					}

				default:
					return false;
			}
		}

		/// <summary>
		/// Compares the point with the stored Matrix window rectangle without DPI scaling, so the
		/// point must use the same units as the values given to SetMatrixWindowSizeAndPosition.
		/// With offset X 100 and width 800, x from 100 to 900 inclusive is inside.
		/// </summary>
		public bool IsInsideUWP(Point coordinates)
		{
			double right = MatrixOffsetX + MatrixWidth;
			double left = MatrixOffsetX;
			double up = MatrixOffsetY;
			double bottom = MatrixOffsetY + MatrixHeight;

			return IsInsideThisArea(coordinates, right, left, up, bottom);
		}

		/// <summary>
		/// All four edges are inclusive, so a point exactly on the right or bottom edge counts as
		/// inside.
		/// </summary>
		private static bool IsInsideThisArea(Point mousePoint, double right, double left, double up, double bottom)
		{
			return mousePoint.X >= left && mousePoint.X <= right && mousePoint.Y >= up && mousePoint.Y <= bottom;
		}

		/// <summary>
		/// Two sequential ints, matching the layout of the Win32 POINT that GetCursorPos fills; the
		/// implicit operator turns it into a Xamarin.Forms Point.
		/// </summary>
		public struct POINT
		{
			public int X;
			public int Y;
			public static implicit operator Point(POINT point)
			{
				return new Point(point.X, point.Y);
			}
		}


		/// <summary>
		/// Win32 call that returns the cursor position in screen coordinates through the out
		/// parameter.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool GetCursorPos(out POINT lpPoint);

		#endregion


		/// <summary>
		/// Acts only when the grid interaction type is Tracker; otherwise the call does nothing. It
		/// updates the local flag and GazeInputManager first and then tells the console, without
		/// awaiting the send.
		/// </summary>
		internal void SetEyetrackerSetCursorPos(bool value)
		{
			if (_userSettings.GridInteractionType == GridInteractionType.Tracker)
			{		
				isSetCursorPos = value;

				GazeInputManager.Instance.SetCursorPosEnabled(value);

				ValueSet vs = new()
				{
					{ "action", "SetEyetrackerSetCursorPos" },
					{ "value", value }
				};
				SendConnection(vs);					
			}

		}

		/// <summary>
		/// Tells this console to call the onPointerClick event.
		/// </summary>
		public async Task<bool> SetMatrixInForegroundUsingClick(bool forcedPerformClick)
		{
			ValueSet vs = new()
			{
				{ "action", "SetMatrixInForegroundUsingClick" },
				{ "forcedPerformClick", forcedPerformClick }
			};

			AppServiceResponse response = await SendConnection(vs);

			return response.Message.ContainsKey("SetMatrixInForegroundDone") && (bool)response.Message["SetMatrixInForegroundDone"];
		}

		/// <summary>
		/// Tells this console to call the Unminimize command.
		/// </summary>
		public async Task<bool> UnminimizeMatrix()
		{
			ValueSet vs = new()
			{
				{ "action", "UnminimizeMatrix" }
			};

			AppServiceResponse response = await SendConnection(vs);

			if (response.Message.ContainsKey("UnminimizeMatrixDone"))
			{
				return true;
			}

			return false;
		}


		/// <summary>
		/// The console reports success by including a StopModelDone key; the named model is passed
		/// under modelName. The server and loopback calls below follow the same presence-of-key
		/// pattern.
		/// </summary>
		public async Task<bool> StopOllamaModel(string model)
		{

			ValueSet vs = new()
			{
				{ "action", "StopModel" },
				{ "modelName", model }
			};

			AppServiceResponse response = await SendConnection(vs);

			if (response.Message.ContainsKey("StopModelDone"))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True when the reply contains StartOllamaServerDone.
		/// </summary>
		public async Task<bool> StartOllamaServer()
		{

			ValueSet vs = new()
			{
				{ "action", "StartOllamaServer" },
			};

			AppServiceResponse response = await SendConnection(vs);

			if (response.Message.ContainsKey("StartOllamaServerDone"))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True when the reply contains StopOllamaServerDone.
		/// </summary>
		public async Task<bool> StopOllamaServer()
		{

			ValueSet vs = new()
			{
				{ "action", "StopOllamaServer" },
			};

			AppServiceResponse response = await SendConnection(vs);

			if (response.Message.ContainsKey("StopOllamaServerDone"))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True when the reply contains AddLoopbackExemptionDone.
		/// </summary>
		public async Task<bool> AddLoopbackExemption()
		{

			ValueSet vs = new()
			{
				{ "action", "AddLoopbackExemption" },
			};

			AppServiceResponse response = await SendConnection(vs);

			if (response.Message.ContainsKey("AddLoopbackExemptionDone"))
			{
				return true;
			}

			return false;
		}
		/// <summary>
		/// The geometry fields are updated before the send, so IsInsideUWP and AdaptSize use the
		/// new values even when the console fails. Sizes and offsets are truncated to int. Any
		/// exception, including a missing resizeDone key, yields false.
		/// </summary>
		public async Task<bool> SetMatrixWindowSizeAndPosition(int processID, Xamarin.Forms.Size windowSize, Point windowOffset, string windowVisualState)
		{
			var res = false;

			var dpi = AppViewModel.CurrentDpi;
			// DPI scaling of a 32-pixel title bar. At 96 dpi this is 32; at 168 dpi it is 56.
			TitleBarHeight = 32 * dpi / 96;

			MatrixHeight = (int)(windowSize.Height);
			MatrixWidth = (int)(windowSize.Width);
			MatrixOffsetY = (int)(windowOffset.Y);
			MatrixOffsetX = (int)(windowOffset.X);

			ValueSet vs = new()
			{
				{ "action", "SetMatrixWindowSizeAndPosition" },
				{ "processID", processID },
				{ "MatrixHeight", MatrixHeight },
				{ "MatrixWidth", MatrixWidth },
				{ "MatrixOffsetY", MatrixOffsetY },
				{ "MatrixOffsetX", MatrixOffsetX },
				{ "WindowVisualState", windowVisualState }
			};

			try
			{
				AppServiceResponse response = await SendConnection(vs);
				res = (bool)response.Message["resizeDone"];
				return res;
			}
			catch (Exception exc)
			{
				return false;
			}
		}

		/// <summary>
		/// Asks the console to maximize the current foreground window; the send is not awaited.
		/// </summary>
		internal void MaximizeForegroundApp()
		{
			ValueSet vs = new()
			{
				{ "action", "MaximizeForegroundApp" }
			};

			SendConnection(vs);
		}

		/// <summary>
		/// Works out the screen area left free beside the Matrix grid and asks the console to fit
		/// the other app into it. Only TopCenter, Left, Right and BottomCenter send a message;
		/// every other position returns without sending.
		/// </summary>
		internal void AdaptSize()
		{
			var pos = App.Container.Resolve<ICurrentStateService>().CurrentGrid.GridPosition;

			double offsetY = 0;
			double offsetX = 0;
			var displayInformation = DisplayInformation.GetForCurrentView();
			// screen pixels resolution (screen full resolution)
			var size = new Xamarin.Forms.Size(displayInformation.ScreenWidthInRawPixels, displayInformation.ScreenHeightInRawPixels);

			if (pos == GridPosition.None || pos == GridPosition.TopCenter || pos == GridPosition.TopRight)
			{
				if (pos == GridPosition.None)
				{
					return;
				}

				if (pos == GridPosition.TopCenter)
				{
					offsetX = 0;
					// On a 1920x1080 screen with MatrixHeight 300 and MatrixOffsetY 0, the free
					// area starts at (0,300) and is 1920x780.
					offsetY = MatrixHeight + MatrixOffsetY;

					size.Height = displayInformation.ScreenHeightInRawPixels - MatrixHeight; //Available height

				}
				else if (pos == GridPosition.TopRight)
				{
					return;
				}
			}
			else if (pos == GridPosition.Left || pos == GridPosition.Center || pos == GridPosition.Right)
			{
				if (pos == GridPosition.Left)
				{
					// With MatrixWidth 400 on a 1920-wide screen, the free area starts at x 400
					// and is 1520 wide.
					offsetX = MatrixWidth;
					offsetY = 0;

					size.Width = displayInformation.ScreenWidthInRawPixels - MatrixWidth; //Available width

				}
				else if (pos == GridPosition.Center)
				{
					return;
				}
				else if (pos == GridPosition.Right)
				{
					// Right keeps the origin at (0,0) and only narrows the width, leaving the
					// grid's strip free at the right edge.
					offsetX = 0;
					offsetY = 0;

					size.Width = displayInformation.ScreenWidthInRawPixels - MatrixWidth; //Available width
				}
			}
			else if (pos == GridPosition.BottomLeft || pos == GridPosition.BottomCenter || pos == GridPosition.BottomRight)
			{

				if (pos == GridPosition.BottomLeft)
				{
					return;
				}
				else if (pos == GridPosition.BottomCenter)
				{
					// BottomCenter keeps the origin at (0,0) and only reduces the height by
					// MatrixHeight.
					offsetX = 0;
					offsetY = 0;

					size.Height = displayInformation.ScreenHeightInRawPixels - MatrixHeight; // Available height

				}
				else if (pos == GridPosition.BottomRight)
				{
					return;
				}
			}

			var windowOffset = new Point(offsetX, offsetY);

			// Sizes and offsets are truncated to int before sending.
			ValueSet vs = new()
			{
				{ "action", "AdaptSize"},
				{ "appHeight", (int)size.Height },
				{ "appWidth", (int)size.Width },
				{ "appOffsetY", (int)windowOffset.Y},
				{ "appOffsetX", (int)windowOffset.X}
			};

			SendConnection(vs);
		}

		/// <summary>
		/// Runs only in player mode; otherwise the request is dropped silently. As an async void
		/// method, the caller cannot await it or see its errors.
		/// </summary>
		internal async void RunFile(string filePath, string param = "")
		{
			if (AppViewModel.App.IsPlayer)
			{
				ValueSet vs = new()
				{
					{ "action", "RunFile" },
					{ "filePath", filePath},
					{ "param", param },
				};

				await SendConnection(vs);
			}
		}

		/// <summary>
		/// Same player-mode gate as RunFile; the console opens the given website.
		/// </summary>
		internal async void RunBrowserAsync(string website)
		{
			if (AppViewModel.App.IsPlayer)
			{
				ValueSet vs = new()
				{
					{ "action", "RunBrowser" },
					{ "website", website },
				};

				await SendConnection(vs);
			}
		}

		/// <summary>
		/// The UWP sends this value when the settings window is closed
		/// </summary>
		/// <param name="isPlayer"></param>
		public void SetIsPlayerInConsoleApp(bool isPlayer)
		{
			// The tracker flag compares the stored interaction type string with the enum name, so
			// the two spellings must match exactly.
			ValueSet vs = new()
			{
				{ "action", "SetIsPlayerInConsoleApp" },
				{ "isPlayer", isPlayer },
				{ "isInteractionEyetracker", GetCurrentUserSettings().SelectedGridInteractionType == GridInteractionType.Tracker.ToString() }
			};

			SendConnection(vs);
		}

		/// <summary>
		/// The ?. returns null when the container yields no state service; callers below
		/// dereference the result directly.
		/// </summary>
		private UserSettings GetCurrentUserSettings()
		{
			return App.Container.Resolve<ICurrentStateService>()?.CurrentUserSettings;
		}

		/// <summary>
		/// The type string itself becomes the message key, with the bool as its value; nothing is
		/// sent unless the interaction type is Tracker.
		/// </summary>
		public void UpdateMillMouseRulingCondition(string type, bool value)
		{
			if (GetCurrentUserSettings().SelectedGridInteractionType == GridInteractionType.Tracker.ToString())
			{
				ValueSet vs = new()
				{
					{ "action", "UpdateMillMouseRulingCondition" },
					{ type, value }
				};

				SendConnection(vs);
			}
		}

		/// <summary>
		/// When the tracker is running, it is stopped first. It restarts only if Tracker is still
		/// the selected interaction type, so switching to another type leaves it stopped. When it
		/// is not running, it starts only for Tracker.
		/// </summary>
		public async Task RestartEyeTracker(OcularParameters ocularParameters, string selectedGridInteractionType)
		{

			if (EyeTrackerActivated)
			{
				await StopEyeTracker();

				if (selectedGridInteractionType == GridInteractionType.Tracker.ToString())
				{
					await StartTracking(AppViewModel.CurrentDpi, ocularParameters);
				}
			}
			else
			{
				if (selectedGridInteractionType == GridInteractionType.Tracker.ToString())
				{
					
					await StartTracking(AppViewModel.CurrentDpi, ocularParameters);
				}
			}

		}

		/// <summary>
		/// EyeTrackerActivated is cleared only after the console replies.
		/// </summary>
		public async Task StopEyeTracker()
		{
			ValueSet vs = new()
			{
				{ "action", "stop" }
			};

			await SendConnection(vs);

			EyeTrackerActivated = false;
		}

        /// <summary>
        /// The type string is used as the key. Any exception while building the message is
        /// swallowed, and the send itself is not awaited, so send failures do not surface here.
        /// </summary>
        public void UpdateSettings(string type, object value)
		{
			try
			{
				ValueSet vs = new()
				{
					{ "action", "UpdateSettings" },
					{ type, value }
				};

				SendConnection(vs);

			}
			catch (Exception e)
			{
			}

		}


		/// <summary>
		/// A tracker with no entry in the table counts as installed; for the others, installed
		/// means their driver directory exists.
		/// </summary>
		private bool IsDriverInstalled(OcularParameters ocularParameters)
		{
			var driverFolders = new Dictionary<EyeTrackers, string>
			{
				{ EyeTrackers.LorvitixV2, @"C:\Program Files\Point Grey Research\FlyCapture2" },
				{ EyeTrackers.LorvitixV3, @"C:\Program Files\FLIR Systems\Spinnaker" },
				{ EyeTrackers.Eyetech, @"C:\Program Files\EyeTechDS\Drivers64" },
				{ EyeTrackers.Intelligaze, @"C:\Program Files\alea technologies\IntelliGaze" },
			};

			if (!driverFolders.TryGetValue(ocularParameters.SelectedEyeTracker, out var driverPath) || Directory.Exists(driverPath))
			{
				return true;
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		/// Trackers with no installer entry return true immediately. Otherwise the user is asked. A
		/// refusal or no internet returns false. The installer is downloaded to the temp folder
		/// with a progress popup and run through the console. The FTP helper is disposed on both
		/// the success and the exception path.
		/// </summary>
		private async Task<bool> InstallDriverForTracker(OcularParameters ocularParameters)
		{
			var driverInstallers = new Dictionary<EyeTrackers, string>
			{
				{ EyeTrackers.LorvitixV2, @"FlyCapture_2.13.3.61_x64.exe" },
				{ EyeTrackers.LorvitixV3, @"SpinnakerSDK_FULL_3.1.0.79_x64.exe" },
				{ EyeTrackers.Eyetech, @"EyeTechDriverInstaller2.exe" },
				{ EyeTrackers.Intelligaze, @"IntelliGaze_v11.3.9449_x64_aio_installer.exe" },
			};

			if (driverInstallers.TryGetValue(ocularParameters.SelectedEyeTracker, out var fileNameToDownload) == false)
			{
				return true;
			}

			TranslateConverter translateConv = Xamarin.Forms.Application.Current.Resources["TranslateConverter"] as TranslateConverter;
			string title = translateConv.Convert("Error", null, null, null).ToString();
			string driverMessage = translateConv.Convert("DoYouWantTrackerDrivers", null, null, null).ToString();
			string yesOption = translateConv.Convert("Yes", null, null, null).ToString();
			string noOption = translateConv.Convert("No", null, null, null).ToString();



			// The && short-circuits, so the internet check runs only after the user agrees.
			if ((await MainPage.DisplayAlert(title, driverMessage, yesOption, noOption) && FileDownloader.CheckForInternetConnection()) == false)
			{
				return false;
			}

			var driverRemoteFilePath = @"Resources/Additional_installers/" + fileNameToDownload;

			try
			{
				var tempDownloadPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fileNameToDownload);

				ProgressBarPopupViewModel popupVm = new ProgressBarPopupViewModel(true)
				{
					CurrentItemName = fileNameToDownload,
					CurrentTaskName = translateConv.Convert("Downloading", null, null, null).ToString()
				};


				var isFileDownloadnSuccess = await FileDownloader.DownloadBlobFile(driverRemoteFilePath, tempDownloadPath, popupVm);

				FileDownloader.DisposeFtp();


				// InstallExe runs only when the download succeeded.
				return isFileDownloadnSuccess && await InstallExe(tempDownloadPath);
			}
			catch
			{
				FileDownloader.DisposeFtp();

				return false;
			}
		}


		/// <summary>
		/// The reply is not inspected. The installer file is deleted once the console answers, so
		/// the console must have finished with it by then, and the method always returns true when
		/// no exception occurs.
		/// </summary>
		public async Task<bool> InstallExe(string exePath, bool useVerySilent = false)
		{
			ValueSet vs = new()
			{
				{ "action", "InstallExe" },
				{ "tempPath", exePath },
				{ "useVerySilent", useVerySilent }
			};


			var response = await SendConnection(vs);

			File.Delete(exePath);
			return true;
		}

		/// <summary>
		/// Re-entrancy flag for CheckAndInstallDrivers, cleared in its finally block.
		/// </summary>
		private bool _isExecuting = false;

		private async Task<bool> CheckAndInstallDrivers(OcularParameters ocularParameters)
		{
			
			// A second call while one is running returns false, so StartTracking from that call
			// does not start the tracker.
			if (_isExecuting)
			{
				
				// To prevent multiple executions at the same time we return false to indicate that the operation is not executed immediately but is in progress 

				return false;
			}
		
			try
			{
				_isExecuting = true;

				// The result of the install attempt is ignored here; the directory check below
				// decides the outcome.
				if (!IsDriverInstalled(ocularParameters))
				{
					await InstallDriverForTracker(ocularParameters);
				}

				// to return the actual installed status we need to check again
				return IsDriverInstalled(ocularParameters);
			}
		
			finally
			{
				_isExecuting = false;
			}
		}


		/// <summary>
		/// Starts only when the drivers are present or were just installed. The calibration path is
		/// LocalFolder\Profiles\&lt;user id&gt;\Calibrations\&lt;tracker name&gt;\ with a trailing
		/// separator; for tracker Eyetech and user id 42 it ends in
		/// Profiles\42\Calibrations\Eyetech\.
		/// </summary>
		public async Task StartTracking(int dpi, OcularParameters ocularParameters)
		{
			if (await CheckAndInstallDrivers(ocularParameters))
			{
				var userId = App.Container.Resolve<ICurrentStateService>()?.CurrentUser?.ID;

				var userCalibrationPath = System.IO.Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path,
				"Profiles",
				userId,
				"Calibrations",
				  $"{ocularParameters.SelectedEyeTracker.ToString()}\\");

		

				ValueSet vs = new()
				{
					{ "action", "StartTracking" },
					{ "selectedEyeTracker", ocularParameters.SelectedEyeTracker.ToString() },
					{ "dpi", dpi},
					{ "eyeTrackerCode",  ocularParameters.EyeTrackerCode},
					{ "gain",  ocularParameters.Gain},
					{ "fps",  ocularParameters.FPS},
					{ "smoothness", ocularParameters.Smoothness },
					{ "selectedTrackingEyes", (int)ocularParameters.SelectedTrackingEyes },
					{ "userCalibrationPath",  userCalibrationPath},
					{ "EyeTrackingSensitivity", ocularParameters.EyeTrackingSensitivity },
					{ "DLensTimeInSecToStartZoom", ocularParameters.DLensTimeInSecToStartZoom },
          { "DLensCalibrationZoom", ocularParameters.isDLensCalibrationZoom}
				};

				await SendConnection(vs);
				// Set only after the console replies, so RestartEyeTracker sees the tracker as
				// active only once this start request has completed.
				EyeTrackerActivated = true;
			}
		}

		/// <summary>
		/// Any failure, whether in the send or from a missing or non-bool presence key, is logged
		/// and reported as false.
		/// </summary>
		public async Task<bool> CheckUirtPresenceAsync()
		{
			try
			{
				ValueSet vs = new()
				{
					{ "action", "checkUirt" }
				};

				var response = await SendConnection(vs);
				return (bool)response.Message["presence"];

			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				return false;
			}
		}


		/// <summary>
		/// There is no try block here, so a missing reply or a missing "code" key throws to the
		/// caller.
		/// </summary>
		public async Task<string> GetSystemInfo(string license)
		{
			ValueSet vs = new()
			{
				{ "action", "HWinfo" },
				{ "license", license }
			};

			var response = await SendConnection(vs);
			return (string)response.Message["code"];
		}

		/// <summary>
		/// Returns the code the console captured, or an empty string after any failure, which is
		/// logged.
		/// </summary>
		public async Task<string> AcquireIrCodeAsync()
		{
			try
			{
				ValueSet vs = new()
				{
					{ "action", "acquireUirt" }
				};

				var response = await SendConnection(vs);
				return (string)response.Message["code"];
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				return String.Empty;
			}

		}

		/// <summary>
		/// Errors are written to the console output and not rethrown.
		/// </summary>
		public async Task TransmitIrCodeAsync(String code)
		{
			try
			{
				ValueSet vs = new()
				{
					{ "action", "transmitUirt" },
					{ "code", code }
				};

				await SendConnection(vs);

			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}


		/// <summary>
		/// Passes the three paths to the console, which does the unzipping and launching.
		/// </summary>
		public async Task UnzipAndRunExecutable(string zipFullPath, string exeFullFilePath, string ArasaacFolderFullDirectoryPath)
		{
			ValueSet vs = new()
			{
				{ "action", "UnzipAndRunExecutable" },
				{ "zipFilePath", zipFullPath },
				{ "exeFilePath", exeFullFilePath },
				{ "arasaacDirectoryPath", ArasaacFolderFullDirectoryPath }
			};

			await SendConnection(vs);
		}

		/// <summary>
		/// async void, so callers cannot wait for the copy or observe its errors.
		/// </summary>
		public async void CopyFile(string fileToCopy, string destPath)
		{
			ValueSet vs = new()
			{
				{ "action", "copy" },
				{ "file", fileToCopy },
				{ "dest", destPath}
			};

			await SendConnection(vs);
		}

		public event EventHandler<object> SystemBrightnessPercentageChanged;
		/// <summary>
		/// The option string is sent as the key and the step as its value. The brightness the
		/// console reports afterwards is raised as a boxed int so a slider can follow it.
		/// </summary>
		public async Task ChangeBrightness(string deIncrOption, int brightStepValue)
		{
			ValueSet vs = new()
			{
				{ "action", "brightnessControl" },
				{ deIncrOption, brightStepValue}
			};


			var response = await SendConnection(vs);
			// Update the BrightnessSlider
			var currentBrightness = (int)response.Message["CurrentBrightness"];
			SystemBrightnessPercentageChanged?.Invoke(this, currentBrightness);
		}

		public event EventHandler<object> SystemSoundVolumePercentageChanged;
		/// <summary>
		/// Same pattern as ChangeBrightness; the reported volume is raised through
		/// SystemSoundVolumePercentageChanged.
		/// </summary>
		public async Task ChangeVolume(string deIncrOption, int volumeStepValue)
		{
			ValueSet vs = new()
			{
				{ "action", "volumeControl" },
				{ deIncrOption, volumeStepValue}
			};

			var response = await SendConnection(vs);

			var currentVolume = (int)response.Message["CurrentVolume"];
			SystemSoundVolumePercentageChanged?.Invoke(this, currentVolume);
		}

		/// <summary>
		/// The chosen power option travels as a key with a null value; only the key carries
		/// meaning.
		/// </summary>
		public void DevicePowerOption(string powerOption)
		{
			ValueSet vs = new()
			{
				{ "action", "devicePowerControl" },
				{ powerOption, null }
			};

			SendConnection(vs);
		}

		/// <summary>
		/// Returns 0 when there is no reply or the reply lacks a percentage key.
		/// </summary>
		internal async Task<int> GetCurrentVolumePercentage()
		{
			ValueSet vs = new()
			{
				{ "action", "getSoundVolumePercentage" }
			};

			int intPercent = 0;
			var response = await SendConnection(vs);

			if (response != null && response.Message.ContainsKey("percentage"))
			{
				intPercent = (int)response.Message["percentage"];
			}

			return intPercent;
		}

		/// <summary>
		/// Any failure returns 100, so callers treat brightness as full when it cannot be read.
		/// </summary>
		internal async Task<int> GetCurrentBrightnessPercentage()
		{
			try
			{
				ValueSet vs = new()
				{
					{ "action", "getBrightnessPercentage"}
				};

				var response = await SendConnection(vs);
				return (int)response.Message["percentage"];
			}
			catch (Exception e)
			{
				return 100;
			}

		}

		// Keyboard Shortcuts
		public async Task<bool> InjectShortcutUsingSendKeys(string[] keys)
		{
			// Keys are joined with no separator, so { "^", "c" } is sent as "^c".
			var keyString = string.Join("", keys);

			ValueSet vs = new()
			{
				{ "action", "InjectShortcutUsingSendKeys" },
				{ "keys", keyString},
			};

			var response = await SendConnection(vs);

			return (bool)response.Message["status"];
		}

		/// <summary>
		/// Sends a command to the Matrix console app to set the eyetracker controlled zone cell's command.
		/// </summary>
		/// <param name="key"></param>
		public void SetEyeTrackerPluginCellSelectedCommand(string key, bool executeInLoop = false)
		{
			if (AppViewModel.App.IsPlayer == false)
			{
				return;
			}

			var currentState = App.Container.Resolve<ICurrentStateService>();
			var currentGrid = currentState.CurrentGrid;

			if (currentGrid.GridType != GridType.ComputerControl)
			{
				return;
			}

			ValueSet vs = new()
			{
				{ "action", "SetEyeTrackerPluginCellSelectedCommand" },
				{ "key", key},
				{ "executeInLoop", executeInLoop}
			};

			SendConnection(vs);
		}

        /// <summary>
        /// Sends only when the user settings enable the phone; each element of args is added under
        /// the key named by action.
        /// </summary>
        internal async Task DPhoneLink(string action, string[] args)
        {
            if (_userSettings.UsePhone)
            {
                ValueSet vs = new()
                {
                    { "action", "DPhoneLink" }
                };

                foreach (string key in args)
                {
                    vs.Add(action, key);
                }

                await SendConnection(vs);
            }
        }

        /// <summary>
        /// Asks the console to create the phone link; the send is not awaited.
        /// </summary>
        internal void CreateDPhoneLink()
        {
            ValueSet vs = new()
            {
                { "action", "CreateDPhoneLink" }
            };

            SendConnection(vs);
        }

        internal void SetIsComputerControlGrid(bool value)
		{
			// The local gaze manager switches mode before the console is told, so local input
			// follows the new mode immediately.
			GazeInputManager.Instance.SetComputerControlMode(value);

			ValueSet vs = new()
			{
				{ "action", "SetIsComputerControlGrid" },
				{ "value", value}
			};

			SendConnection(vs);
		}

		/// <summary>
		/// Returns false unless in player mode with a player service. The path comes from the last
		/// selected file, which must be a StorageFile or a CrossFileInfo; any other type returns
		/// false. The attachment is added in two requests.
		/// </summary>
		internal async Task<bool> WhatsAppAddSelectedAttachment()
		{
			// We can't rely on the message result because is a UI interaction thread, we need to create our own way to notify back when this action is donbe

			bool succeeded = false;
			
			if (AppViewModel.App.IsPlayer && AppViewModel.App.PlayerService != null)
        {
				var filePath = string.Empty;

				var fileToOpen = AppViewModel.App.PlayerService.LastFileSelected;

				if (fileToOpen is Windows.Storage.StorageFile file)
				{
					filePath = file.Path;
				}
				else if (fileToOpen is CrossFileInfo pickerFile)
				{
					filePath = pickerFile.FullPath;
				}
				else
				{
					return false;
				}

				// First step, set whatsapp main window as foreground
				var winsettings_win_trasparent = new ValueSet();
				// The same ValueSet is reused for both steps; it is cleared before the second, so
				// the win_trasparent key is not sent again.
				winsettings_win_trasparent.Add("action", "WhatsAppAddSelectedAttachment");
				winsettings_win_trasparent.Add("win_trasparent", "");

				var win_trasparent_reply = await SendConnection(winsettings_win_trasparent);

				// A missing or non-bool status throws to the caller; false stops before the second
				// step.
				succeeded = (bool)win_trasparent_reply.Message["status"];

				if (succeeded)
				{
					// Pauses 500 ms between the two requests.
					await Task.Delay(500);
					// Second step, move to Select button and press automatically
					winsettings_win_trasparent.Clear();
					winsettings_win_trasparent.Add("action", "WhatsAppAddSelectedAttachment");
					winsettings_win_trasparent.Add("set_path", filePath);
					win_trasparent_reply = await SendConnection(winsettings_win_trasparent);

					succeeded = (bool)win_trasparent_reply.Message["status"];
				}
			}

			return succeeded;
		}

		/// <summary>
		/// Sends the flag to the console; the send is not awaited.
		/// </summary>
		internal void SendEyeTrackerImgData(bool value)
		{
			ValueSet vs = new()
			{
				{ "action", "SendEyeTrackerImgData" },
				{ "value", value}
			};

			SendConnection(vs);
		}

		/// <summary>
		/// Width and height are truncated to int before sending.
		/// </summary>
		internal void AskImgWithSize(Xamarin.Forms.Size size)
		{
			ValueSet vs = new()
			{
				{ "action", "AskImgWithSize" },
				{ "width", (int)size.Width},
				{ "height", (int)size.Height}
			};

			SendConnection(vs);
		}

		internal void AbortAutoClickCommand()
		{
			ValueSet vs = new()
			{
				{ "action", "AbortAutoClickCommand" }
			};

			SendConnection(vs);
		}

		internal async Task FocusOnMainWindow()
		{
			ValueSet vs = new()
			{
				{ "action", "FocusOnMainWindow" }
			};

			await SendConnection(vs);
		}

		/// <summary>
		/// False when the reply lacks isInCall; otherwise the console's bool.
		/// </summary>
		internal async Task<bool> IsCurrentlyInCall()
		{
			ValueSet vs = new()
			{
				{ "action", "IsCurrentlyInCall" }
			};

			var response = await SendConnection(vs);
			return response.Message.ContainsKey("isInCall") && (bool) response.Message["isInCall"];
		}

		/// <summary>
		/// False when the reply lacks the key; otherwise the console's bool.
		/// </summary>
		internal async Task<bool> IsTimeAutomaticallySet()
		{
			ValueSet vs = new()
			{
				{ "action", "IsTimeAutomaticallySet" }
			};

			var response = await SendConnection(vs);
			return response.Message.ContainsKey("IsTimeAutomaticallySet") && (bool)response.Message["IsTimeAutomaticallySet"];
		}

		/// <summary>
		/// Returns the raw reply, so callers inspect its status and message themselves.
		/// </summary>
		public async Task<AppServiceResponse> ConfigureTTSRouting(bool routeToVirtualCable)
		{
			ValueSet vs = new()
			{
				{ "action", "routeTTS" },
				{ "routeToVirtualCable", routeToVirtualCable},
            };

			var response = await SendConnection(vs);

			return response;
		}

		/// <summary>
		/// Returns the console's raw reply to the caller.
		/// </summary>
		public async Task<AppServiceResponse> InstallEcoFix()
		{
			ValueSet vs = new()
			{
				{ "action", "installEcoFix" }
			};

			var response = await SendConnection(vs);

			return response;
		}

		/// <summary>
		/// Returns the console's raw reply to the caller.
		/// </summary>
		public async Task<AppServiceResponse> OpenWindowsKeyboard()
		{
			ValueSet vs = new()
			{
				{ "action", "OpenWindowsKeyboard" },
			};

			var response = await SendConnection(vs);

			return response;
		}


		/// <summary>
		/// Awaits the console's reply before returning.
		/// </summary>
		public async Task CalibrateWithIntelligaze()
		{
			ValueSet vs = new()
			{
				{ "action", "CalibrateWithIntelligaze" }
			};

			await SendConnection(vs);
		}

		/// <summary>
		/// Position and size are passed unchanged in whatever units the caller uses; the send is
		/// not awaited.
		/// </summary>
		public void ShowIntelligazeStatusWindow(int posX,
	int posY,
	int width,
	int height)
		{
			ValueSet vs = new()
			{
				{ "action", "ShowIntelligazeStatusWindow" }, 
				{ "posX", posX }, 
				{ "posY", posY }, 
				{ "width", width }, 
				{ "height", height }
			};

			SendConnection(vs);
		}

		/// <summary>
		/// Fire-and-forget request to hide the status window.
		/// </summary>
		public void HideIntelligazeStatusWindow()
		{
			ValueSet vs = new()
			{
				{ "action", "HideIntelligazeStatusWindow" }
			};

			SendConnection(vs);
		}

		/// <summary>
		/// Fire-and-forget request to open the main menu.
		/// </summary>
		public void ShowIntelligazeMainMenu()
		{
			ValueSet vs = new()
			{
				{ "action", "ShowIntelligazeMainMenu" }
			};

			SendConnection(vs);
		}
	}
}
