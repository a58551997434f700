/*
 * Shows a live camera feed inside a Xamarin.Forms camera control on UWP and saves JPEG snapshots
 * from it into a picture folder. OnElementChanged wires the control and the MessagingCenter
 * messages from ImageManagementViewModel, then SetupCamera picks a camera by panel,
 * InitializeCameraAsync opens a MediaCapture for it, and StartPreviewAsync binds it to a
 * CaptureElement and rotates the stream to match the display. The flags _isInitialized,
 * _isPreviewing, _mirroringPreview and _externalCamera are state that the preview, rotation,
 * capture and cleanup methods all read and update. A double tap tears the capture down through
 * CleanupCameraAsync and sets it up again on the other panel, and app suspend and resume close and
 * reopen the capture in the same way.
 */
using Autofac;
using Matrix.UWP.Renderers;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.DCamera;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Media.Capture;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.System.Display;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using static Windows.Graphics.Display.DisplayInformation;
using static Windows.Storage.CreationCollisionOption;
using static Windows.Storage.FileAccessMode;
using Windows.Storage.Streams; 
using Windows.UI.Core;
using Windows.Graphics.Imaging;
using Windows.Storage.FileProperties;
using Windows.UI.Xaml.Input;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Windows.ApplicationModel;
using Environment = System.Environment;
using Panel = Windows.Devices.Enumeration.Panel;
using Application = Windows.UI.Xaml.Application;
using ImageSource = Xamarin.Forms.ImageSource;
using Stretch = Windows.UI.Xaml.Media.Stretch;
using FlowDirection = Windows.UI.Xaml.FlowDirection;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Controls.IControls.DCamera.DCamera), typeof(Matrix.UWP.Renderers.CameraPreviewRenderer))]
namespace Matrix.UWP.Renderers
{
    /// <summary>
    /// The ExportRenderer attribute registers this class as the UWP renderer for DCamera, with a
    /// CaptureElement as the native control; the control calls back into it through the platform
    /// renderer interface.
    /// </summary>
    public class CameraPreviewRenderer : ViewRenderer<DCamera, CaptureElement>, IControlCameraPreviewPlatformRenderer
    {
        #region Fields

        /// <summary>
        /// Null until InitializeCameraAsync finds a camera, and set back to null by
        /// CleanupCameraAsync, so the next initialization creates a fresh session.
        /// </summary>
        private MediaCapture                _mediaCapture;
        /// <summary>
        /// Recreated on each ReverseCamera and handed to SetNativeControl; while previewing, its
        /// Source is _mediaCapture.
        /// </summary>
        private CaptureElement              _captureElement;
        /// <summary>
        /// Taken for the view that is current when the renderer is constructed; its
        /// CurrentOrientation feeds _displayOrientation.
        /// </summary>
        private readonly DisplayInformation _displayInformation = GetForCurrentView();
        /// <summary>
        /// ConvertDisplayOrientationToDegrees turns this into the rotation applied to the preview
        /// stream.
        /// </summary>
        private DisplayOrientations         _displayOrientation = DisplayOrientations.Portrait;
        /// <summary>
        /// Held active while previewing so the device does not sleep, and released in
        /// StopPreviewAsync.
        /// </summary>
        private readonly DisplayRequest     _displayRequest = new DisplayRequest();
        /// <summary>
        /// Set only after MediaCapture.InitializeAsync succeeds; CleanupCameraAsync stops the
        /// preview only when it is set.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Set once StartPreviewAsync succeeds and cleared at the start of StopPreviewAsync; the
        /// toggle and the messages test it so the preview is not started or stopped twice.
        /// </summary>
        private bool          _isPreviewing;
        /// <summary>
        /// Copy of _isPreviewing taken at suspend, so OnAppResuming knows whether to restart the
        /// preview.
        /// </summary>
        private bool          _previewingBeforeSuspend;
        /// <summary>
        /// Set when the device reports no enclosure panel or Unknown; such a camera gets no preview
        /// rotation and ReverseCamera leaves it in place.
        /// </summary>
        private bool          _externalCamera;
        /// <summary>
        /// Set for a front-panel camera: the CaptureElement is flipped, the rotation is inverted
        /// and saved photos are tagged FlipHorizontal.
        /// </summary>
        private bool          _mirroringPreview;
        /// <summary>
        /// Kept so CustomDispose detaches the handlers from the same application instance they were
        /// attached to.
        /// </summary>
        private Application   _app;
        /// <summary>
        /// Key under which SetPreviewRotationAsync adds the rotation in degrees to the preview
        /// stream's encoding properties.
        /// </summary>
        private static readonly Guid RotationKey = new Guid("C380465D-2271-428C-9B83-ECEA3B4A85C1");
        /// <summary>
        /// Makes a StopPreviewAsync call that overlaps another return at once; it is reset on both
        /// success and failure.
        /// </summary>
        private bool stoppingPreview;

        private static readonly SemaphoreSlim semaphore = new SemaphoreSlim(1);

        /// <summary>
        /// In player mode this is the Pictures folder; otherwise it is the destination folder given
        /// by ImageManagementViewModel.
        /// </summary>
        public StorageFolder UserImagesFolder { get; private set; }
        /// <summary>
        /// Folder takePictureLogic writes to and GetUserImages lists:
        /// Pictures\Matrix\Profiles\&lt;current user name&gt; in player mode, otherwise the view
        /// model's destination.
        /// </summary>
        public StorageFolder MatrixPicturesFolder { get; private set; }
        
        public string UserImagesFolderPath { get; private set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

        /// <summary>
        /// Set in OnElementChanged; the renderer writes IsCameraPresent, ImageFilePath and
        /// IsVisible back to it.
        /// </summary>
        public DCamera DCameraControl { get; private set; }
        
        /// <summary>
        /// Device chosen by InitializeCameraAsync; its panel picks the direction of ReverseCamera
        /// and the panel searched again on resume.
        /// </summary>
        public DeviceInformation CurrentCameraDevice { get; set; }

        /// <summary>
        /// Plays the shutter sound after each saved picture.
        /// </summary>
        private MediaPlayer _mediaPlayer { get; set; }
        private DisplayRequest displayRequest = new DisplayRequest();

        #endregion

        #region Constructor

        /// <summary>
        /// A double tap anywhere on the renderer switches cameras through ReverseCamera.
        /// </summary>
        public CameraPreviewRenderer()
        {
            _mediaPlayer = _mediaPlayer ?? new MediaPlayer();
            DoubleTapped += CameraPreviewRenderer_DoubleTapped;
        }

        #endregion

        #region Element

        /// <summary>
        /// Joins the camera control to this renderer: the control reaches it (LastPlatformRendererInstance) and the image
        /// messages come to it; the first element gets the preview element and the camera, set up as ReverseCamera sets them up.
        /// </summary>
        protected override async void OnElementChanged(ElementChangedEventArgs<DCamera> e)
        {
            base.OnElementChanged(e);

            // Dropping the old element's subscriptions stops a replaced control from still driving
            // this renderer.
            if (e.OldElement != null)
                UnsubscribeFromMessaging();

            // A null new element means the renderer is being detached, so nothing more is set up.
            if (e.NewElement == null)
                return;

            DCameraControl = e.NewElement;
            DCameraControl.LastPlatformRendererInstance = this;
            SubscribeToMessaging();

            // Control is non-null once SetNativeControl has run, so the app handlers and camera
            // are set up only for the first element; later elements share the running preview.
            if (Control != null)
                return;
            // An exception anywhere in setup is caught here, and SetNativeControl is then not
            // reached.
            try
            {
                _app = Application.Current;
                _app.Suspending += OnAppSuspending;
                _app.Resuming += OnAppResuming;

                _captureElement = new CaptureElement
                {
                    Stretch = Stretch.UniformToFill
                };

                // Asks for the back camera, which falls back to the first video device, and starts
                // the preview before the element becomes the native control.
                await SetupCamera(Panel.Back);

                SetNativeControl(_captureElement);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Camera Initialization, Orientation and Aspect Ratio

        /// <summary>
        /// Shared by first setup and ReverseCamera: it records the orientation, hooks orientation
        /// changes, opens the camera for the panel and starts the preview unless one is already
        /// running.
        /// </summary>
        private async Task SetupCamera(Panel panel)
        {
            _displayOrientation = _displayInformation.CurrentOrientation;
            // Removing before adding keeps one subscription when SetupCamera runs again on each
            // camera switch.
            _displayInformation.OrientationChanged -= OnOrientationChanged;
            _displayInformation.OrientationChanged += OnOrientationChanged;

            await InitializeCameraAsync(panel);

            if (!_isPreviewing)
                await StartPreviewAsync();
        }

        /// <summary>
        /// The orientation is always recorded, but rotation is applied only while previewing,
        /// because StartPreviewAsync applies it on each start.
        /// </summary>
        private async void OnOrientationChanged(DisplayInformation sender, object args)
        {
            _displayOrientation = sender.CurrentOrientation;

            if (_isPreviewing)
                await SetPreviewRotationAsync();
        }

        /// <summary>
        /// Public toggle the control can call; it starts the preview when off and stops it when on.
        /// </summary>
        public async Task TurnOnOffCameraAsync()
        {
            if (!_isPreviewing)
                await StartPreviewAsync();
            else if (_isPreviewing)
                await StopPreviewAsync();
        }


        private async void OnCameraPreviewTapped(object sender, TappedRoutedEventArgs e)
        {
            await TurnOnOffCameraAsync();
        }

        private async void CameraPreviewRenderer_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            await ReverseCamera();
        }

        /// <summary>
        /// Does nothing while a MediaCapture exists, so after CleanupCameraAsync has nulled it, as
        /// on resume or a camera switch, a new session is opened for the panel.
        /// </summary>
        private async Task InitializeCameraAsync(Panel panel)
        {
            if (_mediaCapture == null)
            {
                // Yields a device on the requested panel, else the first video device, and null
                // only when there are none.
                CurrentCameraDevice = await FindCameraDeviceByPanelAsyncOriginal(panel);

                if (CurrentCameraDevice == null)
                {
                    Debug.WriteLine("No camera found");
                    // The dialog also runs CleanupCameraAsync; IsCameraPresent false tells the
                    // control no camera is available.
                    DisplayCameraWarningDialog("Any camera found", "Check camera connection and try again.", "OK");
                    DCameraControl.IsCameraPresent = false;
                    return;
                }
                
                DCameraControl.IsCameraPresent = true;
                _mediaCapture = new MediaCapture();

                var settings = new MediaCaptureInitializationSettings { VideoDeviceId = CurrentCameraDevice.Id };

                try
                {
                    // If this throws, _isInitialized stays false and the panel flags below keep
                    // their previous values.
                    await _mediaCapture.InitializeAsync(settings);
                    _isInitialized = true;
                }
                catch (UnauthorizedAccessException)
                {
                    Debug.WriteLine("Camera access denied");
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Exception initializing MediaCapture - {0}: {1}", CurrentCameraDevice.Id, ex.ToString());
                }

                if (_isInitialized)
                {
                    // A camera without enclosure information is treated as external and leaves
                    // _mirroringPreview as it was.
                    if (CurrentCameraDevice.EnclosureLocation == null || CurrentCameraDevice.EnclosureLocation.Panel == Panel.Unknown)
                    {
                        _externalCamera = true;
                    }
                    else
                    {
                        _externalCamera = false;
                        _mirroringPreview = CurrentCameraDevice.EnclosureLocation.Panel == Panel.Front;
                    }
                }
            }
        }

        /// <summary>
        /// Returns void so callers do not wait for the alert; the alert is skipped in player mode,
        /// but the camera is cleaned up either way.
        /// </summary>
        private async void DisplayCameraWarningDialog(string title, string content, string button1Text)
        {
            if (!AppViewModel.App.IsPlayer)
                await Matrix.MainPage.DisplayAlert(title, content, "Ok");
            await CleanupCameraAsync();
        }

        /// <summary>
        /// Runs only when a MediaCapture exists; any failure shows the warning dialog, which also
        /// cleans up the camera.
        /// </summary>
        private async Task StartPreviewAsync()
        {
            try
            {
                if (_mediaCapture != null)
                {
                    // Start the preview, prevent the device from sleeping, and update the UI
                    _displayRequest.RequestActive();
                    _captureElement.Source = _mediaCapture;
                    // RightToLeft flow mirrors the element horizontally, so a front camera preview
                    // looks like a mirror.
                    _captureElement.FlowDirection = _mirroringPreview ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
                    await _mediaCapture.StartPreviewAsync();
                    _isPreviewing = true;

                    // Rotation metadata is added only once the preview has started.
                    if (_isPreviewing)
                        await SetPreviewRotationAsync();
                }
            }
            catch (Exception)
            {
                DisplayCameraWarningDialog("Camera Error", "Check camera connection and try again.", "OK");
            }
        }

        private async Task StopPreviewAsync()
        {
            try
            {
                // Prevent stopping the preview more than once
                if (stoppingPreview)
                    return;
                stoppingPreview = true;

                if (_mediaCapture != null)
                {
                    // Stop the preview
                    _isPreviewing = false;
                    // _isPreviewing is cleared before the await, so a toggle or message arriving
                    // during the stop already sees the preview as off.
                    await _mediaCapture.StopPreviewAsync();

                    // Use the dispatcher because this method is sometimes called from non-UI threads
                    await Dispatcher.RunAsync(CoreDispatcherPriority.High, () =>
                    {
                        // Allow the device to sleep now that the preview is stopped
                        _displayRequest.RequestRelease();
                    });
                }
                stoppingPreview = false;

            }
            catch (Exception e)
            {
                stoppingPreview = false;
                // Unlike DisplayCameraWarningDialog, this alert is shown in player mode too, and
                // the camera is not cleaned up.
                await Matrix.MainPage.DisplayAlert("Camera Error", "Check camera connection and try again.", "OK");
            }
        }

        /// <summary>
        /// Example: Portrait gives 90 degrees; with a mirrored front camera it becomes (360 - 90) %
        /// 360 = 270, while Landscape stays 0 because of the modulo.
        /// </summary>
        private async Task SetPreviewRotationAsync()
        {
            // Only need to update the orientation if the camera is mounted on the device
            if (_externalCamera)
            {
                return;
            }

            try
            {
                // Calculate which way and how far to rotate the preview
                int rotationDegrees = ConvertDisplayOrientationToDegrees(_displayOrientation);

                // The rotation direction needs to be inverted if the preview is being mirrored
                if (_mirroringPreview)
                {
                    rotationDegrees = (360 - rotationDegrees) % 360;
                }

                // Add rotation metadata to the preview stream to make sure the aspect ratio / dimensions match when rendering and getting preview frames
                IMediaEncodingProperties props = _mediaCapture.VideoDeviceController.GetMediaStreamProperties(MediaStreamType.VideoPreview);
                // The property set is read from the device on each call, and the rotation is added
                // to it before it is written back.
                props.Properties.Add(RotationKey, rotationDegrees);
                await _mediaCapture.SetEncodingPropertiesAsync(MediaStreamType.VideoPreview, props, null);
                return;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// In player mode it builds Pictures\Matrix\Profiles\&lt;user name&gt;, creating missing
        /// folders, before capturing; otherwise it writes to whatever folder was set last. Errors
        /// are caught and dropped.
        /// </summary>
        public async Task TakePictureAsync()
        {
            try
            {
                if (AppViewModel.App.IsPlayer)
                {
                    UserImagesFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    UserImagesFolder = await StorageFolder.GetFolderFromPathAsync(UserImagesFolderPath);

                    MatrixPicturesFolder = await UserImagesFolder.CreateFolderAsync("Matrix", CreationCollisionOption.OpenIfExists);
                    MatrixPicturesFolder = await MatrixPicturesFolder.CreateFolderAsync("Profiles", CreationCollisionOption.OpenIfExists);
                    // The user name comes from ICurrentStateService resolved from the app's
                    // Autofac container.
                    MatrixPicturesFolder = await MatrixPicturesFolder.CreateFolderAsync(Matrix.App.Container.Resolve<ICurrentStateService>().CurrentUser.Name, CreationCollisionOption.OpenIfExists);
                }

                await takePictureLogic();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Handler for the TakePic message: the destination comes from the sender's
        /// DestinationPath, and a null view model keeps the previous folder.
        /// </summary>
        private async Task TakePictureAsync(ImageManagementViewModel imageManagementVM)
        {
            try
            {
                if (imageManagementVM != null)
                {
                    UserImagesFolder = await StorageFolder.GetFolderFromPathAsync(imageManagementVM.DestinationPath);
                    MatrixPicturesFolder = UserImagesFolder;
                }

                await takePictureLogic();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Permanently deletes the photo whose path the control holds; an empty or whitespace path
        /// does nothing, and errors are caught and dropped.
        /// </summary>
        private async Task DeletePhotoAsync()
        {
            try
            {
                if (!string.IsNullOrEmpty(DCameraControl.ImageFilePath) && 
                    !string.IsNullOrWhiteSpace(DCameraControl.ImageFilePath))
                {
                    StorageFile storageFile1 = await StorageFile.GetFileFromPathAsync(DCameraControl.ImageFilePath);

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    await storageFile1.DeleteAsync(StorageDeleteOption.PermanentDelete);
                } 
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Writes one JPEG into the folder at UserImagesFolderPath as Picture.jpg, with a unique
        /// name such as Picture (2).jpg on collision, tagged with Normal orientation.
        /// </summary>
        private async Task CapturePhotoFromStream()
        {
            UserImagesFolder = await StorageFolder.GetFolderFromPathAsync(UserImagesFolderPath);
            StorageFile storageFile = await UserImagesFolder.CreateFileAsync("Picture.jpg", GenerateUniqueName);

            using (InMemoryRandomAccessStream captureStream = new InMemoryRandomAccessStream())
            {
                await _mediaCapture.CapturePhotoToStreamAsync(ImageEncodingProperties.CreateJpeg(), captureStream);

                // Transcoding from the in-memory capture into the file lets the orientation tag be
                // set while the file is written.
                using (var inputStream = await storageFile.OpenAsync(ReadWrite))
                {
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(captureStream);
                    BitmapEncoder encoder = await BitmapEncoder.CreateForTranscodingAsync(inputStream, decoder);

                    var properties = new BitmapPropertySet {
                        { "System.Photo.Orientation", new BitmapTypedValue(PhotoOrientation.Normal, PropertyType.UInt16) }
                    };

                    await encoder.BitmapProperties.SetPropertiesAsync(properties);

                    await encoder.FlushAsync();
                    encoder = null;
                }
            }
        }

        /// <summary>
        /// MatrixPicturesFolder must have been set by one of the TakePictureAsync overloads before
        /// this lists its files as image sources by path.
        /// </summary>
        public async Task<ObservableCollection<ImageSource>> GetUserImages()
        {
            ObservableCollection<ImageSource> pics = new ObservableCollection<ImageSource>();
            IReadOnlyList<StorageFile> files = await MatrixPicturesFolder.GetFilesAsync();

            foreach (StorageFile file in files)
            {
                pics.Add(ImageSource.FromFile(file.Path));
            }

            return pics;
        }

        /// <summary>
        /// Shared by both TakePictureAsync overloads; each shot gets a new GUID file name, so the
        /// collision option rarely matters.
        /// </summary>
        private async Task takePictureLogic()
        {
            StorageFile storageFile = await MatrixPicturesFolder.CreateFileAsync($"{Guid.NewGuid()}.jpg", GenerateUniqueName);

            InMemoryRandomAccessStream captureStream = new InMemoryRandomAccessStream();

            await _mediaCapture?.CapturePhotoToStreamAsync(ImageEncodingProperties.CreateJpeg(), captureStream);

            PhotoOrientation photoOrientation = PhotoOrientation.Normal;
            // Front camera shots are tagged FlipHorizontal, so viewers show them flipped like the
            // mirrored preview.
            if (_mirroringPreview)
            {
                photoOrientation = PhotoOrientation.FlipHorizontal;
            }
            using (var inputStream = await storageFile.OpenAsync(ReadWrite))
            {
                BitmapDecoder decoder = await BitmapDecoder.CreateAsync(captureStream);
                BitmapEncoder encoder = await BitmapEncoder.CreateForTranscodingAsync(inputStream, decoder);

                var properties = new BitmapPropertySet {
                    { "System.Photo.Orientation", new BitmapTypedValue(photoOrientation, PropertyType.UInt16) }
                };

                await encoder.BitmapProperties.SetPropertiesAsync(properties);

                await encoder.FlushAsync();
                encoder = null;
            }

            // Disposed only after the encoder has flushed, because the decoder reads from this
            // stream until then.
            captureStream.Dispose();

            // DeletePhotoAsync later deletes the file at this path when DeletePic is received.
            DCameraControl.ImageFilePath = storageFile.Path;

            #region Sound
            // The shutter sound is loaded from the app package's Media folder.
            StorageFile sf = await Package.Current.InstalledLocation.GetFileAsync("Media\\CameraClick.mp3");
            _mediaPlayer.Source = MediaSource.CreateFromStorageFile(sf);
            _mediaPlayer.Play();

            // Makes the control blink for 300 ms after each shot.
            DCameraControl.IsVisible = false;
            await Task.Delay(300);
            DCameraControl.IsVisible = true;
            #endregion
        }

        /// <summary>
        /// Landscape and any value not listed map to 0.
        /// </summary>
        private int ConvertDisplayOrientationToDegrees(DisplayOrientations orientation)
        {
            switch (orientation)
            {
                case DisplayOrientations.Portrait:
                    return 90;
                case DisplayOrientations.LandscapeFlipped:
                    return 180;
                case DisplayOrientations.PortraitFlipped:
                    return 270;
                case DisplayOrientations.Landscape:
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Prefers a device on the requested panel, falls back to the first video device, and
        /// returns null only when none exist.
        /// </summary>
        private async Task<DeviceInformation> FindCameraDeviceByPanelAsyncOriginal(Panel desiredPanel)
        {
            var allVideoDevices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
            DeviceInformation desiredDevice = allVideoDevices.FirstOrDefault(d => d.EnclosureLocation != null && d.EnclosureLocation.Panel == desiredPanel);

            return desiredDevice ?? allVideoDevices.FirstOrDefault();
        }

        /// <summary>
        /// With two or more devices only a panel match is returned; with fewer, Back yields null,
        /// Front yields the single device, and Unknown yields null.
        /// </summary>
        private async Task<DeviceInformation> FindCameraDeviceByPanelAsync(Panel desiredPanel)
        {
            var allVideoDevices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
            DeviceInformation desiredDevice = null;

            if (allVideoDevices.Count >= 2)
            {
                desiredDevice = allVideoDevices.ToList().FirstOrDefault(d => d.EnclosureLocation != null && d.EnclosureLocation.Panel == desiredPanel);
            }
            else if (allVideoDevices.Count < 2 && desiredPanel == Panel.Back)
            {
                desiredDevice = null;
            }
            else if (allVideoDevices.Count < 2 && desiredPanel == Panel.Front)
            {
                desiredDevice = allVideoDevices.ToList().FirstOrDefault();
            }

            return desiredDevice;
        }

        /// <summary>
        /// Switches between the back and front cameras; external cameras are left as they are.
        /// </summary>
        public async Task ReverseCamera()
        {
            try
            {
                if (_externalCamera)
                {
                    return;
                }
                // Must run first: it nulls _mediaCapture, without which InitializeCameraAsync
                // would keep the old device.
                await CleanupCameraAsync();

                _app = Application.Current;
                // These handlers are added again on every camera switch, once each.
                _app.Suspending -= OnAppSuspending;
                _app.Resuming -= OnAppResuming;
                _app.Suspending += OnAppSuspending;
                _app.Resuming += OnAppResuming;

                _captureElement = new CaptureElement
                {
                    Stretch = Stretch.UniformToFill
                };

                // Any non-Back panel switches to Back; example: a Front device is replaced by the
                // Back one.
                if (CurrentCameraDevice.EnclosureLocation?.Panel == Panel.Back)
                {
                    await SetupCamera(Panel.Front);
                }
                else
                {
                    await SetupCamera(Panel.Back);
                }

                // The new CaptureElement replaces the previous native control.
                SetNativeControl(_captureElement);
            }
            catch (Exception e)
            {
            }
        }
        #endregion

        #region Camera Cleanup

        /// <summary>
        /// Stops the preview, detaches the source, then disposes the session; each step checks its
        /// own state, so it can run when nothing is open.
        /// </summary>
        private async Task CleanupCameraAsync()
        {
            if (_isInitialized)
            {
                if (_isPreviewing)
                {
                    // The call to stop the preview is included here for completeness, but can be
                    // safely removed if a call to MediaCapture.Dispose() is being made later,
                    // as the preview will be automatically stopped at that point
                    await StopPreviewAsync();
                }

                _isInitialized = false;
            }

            if (_captureElement != null)
            {
                // Detached before disposal so the element no longer points at the disposed
                // session.
                _captureElement.Source = null;
            }

            if (_mediaCapture != null)
            {
                _mediaCapture.Dispose();
                _mediaCapture = null;
            }
        }

        #endregion

        #region Application Event Handlers

        private async void OnAppSuspending(object sender, SuspendingEventArgs e)
        {
            // The deferral holds suspension until the cleanup has finished.
            var deferral = e.SuspendingOperation.GetDeferral();
            // Recorded before cleanup, because stopping the preview clears _isPreviewing.
            _previewingBeforeSuspend = _isPreviewing;
            await CleanupCameraAsync();
            deferral.Complete();
        }

        private async void OnAppResuming(object sender, object o)
        {
            _displayOrientation = _displayInformation.CurrentOrientation;
            _displayInformation.OrientationChanged -= OnOrientationChanged;
            _displayInformation.OrientationChanged += OnOrientationChanged;

            // Reopens the last device's panel; Unknown, used when there is no device, matches no
            // enclosure, so the search falls back to the first video device.
            await InitializeCameraAsync(CurrentCameraDevice?.EnclosureLocation?.Panel ?? Panel.Unknown);
            // The preview starts again only if it was on when the app was suspended.
            if (_previewingBeforeSuspend && !_isPreviewing)
                await StartPreviewAsync();
        }
        #endregion

        #region Unsubscribe and Subscribe TO Messaging

        /// <summary>
        /// The renderer is the subscriber for all four messages, so UnsubscribeFromMessaging
        /// removes exactly these.
        /// </summary>
        private void SubscribeToMessaging()
        {
            MessagingCenter.Subscribe<ImageManagementViewModel>(this, "TakePic", async (s) =>
            {
                // The sender is passed on so the photo goes to its DestinationPath.
                await TakePictureAsync(s);
            });

            MessagingCenter.Subscribe<ImageManagementViewModel>(this, "CA_On", async (s) =>
            {
                // The preview starts only if it is off, so repeated CA_On messages do nothing.
                if (!_isPreviewing)
                    await StartPreviewAsync();
            });

            MessagingCenter.Subscribe<ImageManagementViewModel>(this, "CA_Off", async (s) =>
            {
                // The preview stops only if it is on.
                if (_isPreviewing)
                    await StopPreviewAsync();
            });

            MessagingCenter.Subscribe<ImageManagementViewModel>(this, "DeletePic", async (s) =>
            {
                await DeletePhotoAsync();
            });
        }

        /// <summary>
        /// Names and sender type must match SubscribeToMessaging for the handlers to be removed.
        /// </summary>
        private void UnsubscribeFromMessaging()
        {
            MessagingCenter.Unsubscribe<ImageManagementViewModel>(this, "TakePic");
            MessagingCenter.Unsubscribe<ImageManagementViewModel>(this, "CA_On");
            MessagingCenter.Unsubscribe<ImageManagementViewModel>(this, "CA_Off");
            MessagingCenter.Unsubscribe<ImageManagementViewModel>(this, "DeletePic");
        }
        #endregion

        #region Unimplemented Properties And Methods

        public string RendererId { get; set; }

        public void Init()
        {
        }

        public Xamarin.Forms.View ToView()
        {
            // No Forms view is provided for this renderer; callers get null.
            return null;
        }
        #endregion

        public void DisposeOnPlayerClosed()
        {
        }

        /// <summary>
        /// Detaches the app handlers, then starts cleanup without awaiting it, so the camera may
        /// still be closing after this returns.
        /// </summary>
        public void CustomDispose()
        {
            // A resume no longer opens the camera of a disposed preview.
            if (_app != null)
            {
                _app.Suspending -= OnAppSuspending;
                _app.Resuming -= OnAppResuming;
            }
            _ = CleanupCameraAsync();
        }
    }
}
