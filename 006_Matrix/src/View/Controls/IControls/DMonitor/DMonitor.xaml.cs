/*
 * Shows an eye-tracker monitor in one of two modes: a live camera image decoded from byte arrays
 * the app view model supplies, or a schematic face placed and rotated from pupil positions. Pupil
 * events turn normalized pupil coordinates into a smoothed face center, angle and scale kept in
 * fields. Painting then reads those fields, draws the face into an offscreen bitmap and copies
 * that onto the visible canvas at the face center. The mode flag is static, so every instance
 * shares it, and a messaging-center message toggles it unless an Intelligaze tracker is selected.
 * InitAsync attaches the event handlers and Dispose detaches the same set.
 */
using Matrix.ViewModels;
using SkiaSharp;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Autofac;
using SkiaSharp.Views.Forms;
using static Matrix.Shared.Utility.ConsoleLinker;
using Matrix.Shared.Enums;
using Matrix.Shared.Plugins.PcControl;
using System.Reflection.Emit;
using Matrix.Shared;

namespace Matrix.View.Controls.IControls.DMonitor
{
    /// <summary>
    /// Control to show the eye tracker monitor.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Description("it-IT", "Visualizzazione monitor dello sguardo")]
    [Description("us-US", "Eye tracker monitor Control")]

    [EditorIControl(typeof(DMonitorEditor), typeof(DMonitorConfiguration), typeof(DMonitorViewModel))]
    public partial class DMonitor : IControlBase, IPlayerIControl
    {
        /// <summary>
        /// Given a new value per instance in the constructor; nothing else in this class reads it.
        /// </summary>
        private Guid Guid { get; }
        private SKBitmap bitmap;
        /// <summary>
        /// Base size of the face picture; the drawn rectangle is this size times finalScale.
        /// </summary>
        private const int _faceWidth = 221;
        private const int _faceHeight = 256;
        /// <summary>
        /// Eye positions measured from the top-left of the unscaled face rectangle, scaled by
        /// finalScale when drawn.
        /// </summary>
        private const int rEyePointX = 63;
        private const int rEyePointY = 104;
        private const int lEyePointX = 155;
        private const int lEyePointY = 104;
        private const float additionalScale = 0.3f;
        private string backgroundColorHex { get; set; }
        /// <summary>
        /// Set from the user's screen distance, then replaced by the smoothed scale on every
        /// processed sample. For example, a distance of 50 gives 1/(50/100) = 2.0, and 200 gives
        /// 0.5.
        /// </summary>
        private float lastScale = 1.0f;
        /// <summary>
        /// Number of consecutive pupil-less samples for which the last valid sample is reused
        /// before the face is hidden.
        /// </summary>
        private const int framesOfTolerance = 5;
        private const string faceImagePathGreen = "Matrix.Resources.Images.SchematicDMonitorPreview.schematicModeV3GreenBIG.png";  // Path green
        private const string faceImagePathYellow = "Matrix.Resources.Images.SchematicDMonitorPreview.schematicModeV3YellowBIG.png";  // Path yellow
        private const string faceImagePathRed = "Matrix.Resources.Images.SchematicDMonitorPreview.schematicModeV3RedBIG.png";   // Path red
        /// <summary>
        /// Fixed offscreen width; the offscreen height follows the visible canvas aspect ratio.
        /// </summary>
        private const int offScreenCanvasResolution = 480;
        /// <summary>
        /// Reference dimension: finalScale = lastScale * 0.3 * (smaller offscreen side / 350).
        /// </summary>
        private const float faceSize = 350.0f;
        /// <summary>
        /// Distances from any edge, in normalized 0..1 units, that turn the face yellow (under 0.3)
        /// or red (under 0.15). A center x of 0.2 is yellow, 0.1 is red, and (0.5, 0.5) is green.
        /// </summary>
        private const float offCenterToYellowFace = 0.3f;
        private const float offCenterToRedFace = 0.15f;

        /// <summary>
        /// Smoothed face center in normalized canvas units and rotation in radians; these are what
        /// the painting code reads.
        /// </summary>
        private float lastFaceCenterX;
        private float lastFaceCenterY;
        private float lastAngle;
        /// <summary>
        /// The schematic face is drawn only while this is true.
        /// </summary>
        private bool hasValidPupilData = false;
        /// <summary>
        /// Horizontal pupil gap kept from the last two-pupil sample, used to place the face when
        /// only one pupil is seen. It starts at 0.
        /// </summary>
        private float lastEyeDistance = 0;
        private bool leftPupilPresent = false;
        private bool rightPupilPresent = false;
        private float yFaceOffset = 0f;
        private int missingPupilDataCount = 0;
        private PupilsData lastValidPupilsData;
        private bool _isIntelligazeMode = false;
        /// <summary>
        /// Exponential smoothing state: value += 0.3 * (target - value). For example, 0.5 moving
        /// toward 0.6 becomes 0.53, then 0.551.
        /// </summary>
        private float _smoothedFaceCenterX;
        private float _smoothedFaceCenterY;
        private float _smoothedAngle;
        private bool _smoothingInitialized = false;
        private const float _smoothingFactor = 0.3f;

        /// <summary>
        /// Initializes a new instance of the DMonitor control.
        /// </summary>
        public DMonitor()
        {
            Guid = Guid.NewGuid();
            InitializeComponent();
            // InitAsync contains no await, so it runs to completion before the constructor
            // returns; any exception it raises ends up in the ignored Task rather than being
            // thrown here.
            InitAsync();
        }

        /// <summary>
        /// Initializes the async resources.
        /// </summary>
        public async Task InitAsync()
        {
            this.SizeChanged += DMonitor_SizeChanged;
            // Must run first, because the branches below and several handlers depend on
            // _isIntelligazeMode.
            CheckIntelligazeMode();

            // If in Intelligaze mode, set live image mode to false
            if (_isIntelligazeMode)
            {
                // isLiveImageMode is static, so this switches every DMonitor instance to schematic
                // mode.
                isLiveImageMode = false;
            }


            if (!_isIntelligazeMode)
            {
                // Only non-Intelligaze trackers are asked for image data; the same call is
                // repeated when the user settings view closes.
                Instance.SendEyeTrackerImgData(true);
            }
            canvasView.PaintSurface += CanvasView_PaintSurface;
            // Seeds the live image with the last frame the view model holds, so live mode can draw
            // before the next change event arrives.
            byte[] image = AppViewModel.App.DMonitorBytesImage;
  
            UpdateCanvasImageFromByteArray(image);
            AppViewModel.App.DMonitorImageDataChanged += AppViewModel_ImageDataChanged;
            PupilsDataChanged += ConsoleLinker_PupilsDataChanged;
            // Each message flips the shared mode through SwitchMode; Dispose unsubscribes by the
            // same message name.
            MessagingCenter.Subscribe<PcControlPlugin>(this, "DeviceControl_ChangeDMonitorMode", (PcControlPlugin sender) =>
            {
                SwitchMode();
            });

            UserSettingsViewModel.UserSettingsViewClosed += Instance_SettingsFromPlayerExited;

            // Face bitmaps are static, decoded once from embedded resources and shared by all
            // instances.
            if (faceBitmapGreen == null)
            {
                using (Stream stream = typeof(DMonitor).Assembly.GetManifestResourceStream(faceImagePathGreen))
                {
                    faceBitmapGreen = SKBitmap.Decode(stream);
                }
            }

            if (faceBitmapYellow == null)
            {
                using (Stream stream = typeof(DMonitor).Assembly.GetManifestResourceStream(faceImagePathYellow))
                {
                    faceBitmapYellow = SKBitmap.Decode(stream);
                }
            }

            if (faceBitmapRed == null)
            {
                using (Stream stream = typeof(DMonitor).Assembly.GetManifestResourceStream(faceImagePathRed))
                {
                    faceBitmapRed = SKBitmap.Decode(stream);
                }
            }
        }

        private void Instance_SettingsFromPlayerExited(object sender, EventArgs e)
        {
            if (!_isIntelligazeMode)
            {
                Instance.SendEyeTrackerImgData(true);
            }
        }


        /// <summary>
        /// Handles the BindingContextChanged event.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The background color is taken when the context is set; schematic mode neither clears
            // nor draws while it is null or empty.
            var viewModel = BindingContext as DMonitorViewModel;
            if (viewModel != null)
            {
                backgroundColorHex = viewModel.CurrentValue.BackgroundColor;
            }
        }

        /// <summary>
        /// Static, shared across instances; changed by InitAsync and SwitchMode.
        /// </summary>
        private static bool isLiveImageMode = true;

        /// <summary>
        /// Explicit interface member that forwards to the control's own BindingContext.
        /// </summary>
        object IPlayerIControl.BindingContext
        {
            get
            {
                return base.BindingContext;
            }
            set
            {
                base.BindingContext = value;
            }
        }

        /// <summary>
        /// Handles the PaintSurface event of the CanvasView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The event data.</param>
        private void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;

            // Live mode clears to transparent before drawing the frame. Schematic mode fills the
            // background and draws the face only while pupil data is valid.
            if (isLiveImageMode)
            {
                canvas.Clear();
                DrawLiveImageMode(canvas, info);
            }
            else if (!isLiveImageMode && !string.IsNullOrEmpty(backgroundColorHex))
            {
                canvas.Clear(SKColor.Parse(backgroundColorHex));
                if (hasValidPupilData)
                {
                    DrawSchematicMode(canvas, info.Width, info.Height);
                }
            }
        }

        /// <summary>
        /// Handles the SizeChanged event of the DMonitor control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void DMonitor_SizeChanged(object sender, EventArgs e)
        {
            var sze = sender as DMonitor;
            Size actualSize = new Size(sze.Width, sze.Height);

            if (!_isIntelligazeMode)
            { 
                // Requests images matching the new control size, for non-Intelligaze trackers
                // only.
                Instance.AskImgWithSize(actualSize);
            }
            // This buffer matches the control size, but the next schematic paint replaces it with
            // a 480-wide one through EnsureOffscreenCanvasInitialized.
            InitializeOffscreenCanvas((float)actualSize.Width, (float)actualSize.Height);
        }

        /// <summary>
        /// Initializes the offscreen canvas with the specified width and height.
        /// </summary>
        /// <param name="width">The width of the offscreen canvas.</param>
        /// <param name="height">The height of the offscreen canvas.</param>
        private void InitializeOffscreenCanvas(float width, float height)
        {
            // The canvas is disposed before the bitmap it draws into, and both are rebuilt
            // together so they never get out of step.
            offscreenCanvas?.Dispose();
            offscreenBitmap?.Dispose();

            offscreenBitmap = new SKBitmap((int)width, (int)height);
            offscreenCanvas = new SKCanvas(offscreenBitmap);
        }

        /// <summary>
        /// Handles the ImageDataChanged event of the AppViewModel.
        /// </summary>
        /// <param name="newImageData">The new image data as a byte array.</param>
        private void AppViewModel_ImageDataChanged(byte[] newImageData)
        {
            if (isLiveImageMode)
            {
                UpdateCanvasImageFromByteArray(newImageData);
            }
        }

        /// <summary>
        /// Handles the PupilsData event of the ConsoleLinker.
        /// </summary>
        /// <param name="pupilsData">The pupils data.</param>
        private void ConsoleLinker_PupilsDataChanged(PupilsData pupilsData)
        {
            // Pupil events are ignored in live mode, so the face state stays as it was until
            // schematic mode returns.
            if (!isLiveImageMode)
            {
                // A zero or negative distance leaves lastScale as is, so the scale target equals
                // the previous smoothed scale and holds steady.
                if (pupilsData.ScreenDistance > 0.0f)
                {
                    // Set scale on the base of the real user distance from monitor
                    lastScale = (1.0f / (pupilsData.ScreenDistance / 100.0f));
                }

                if (pupilsData.leftPupilPresent || pupilsData.rightPupilPresent)
                {
                    UpdatePupilData(pupilsData);
                    missingPupilDataCount = 0;
                    lastValidPupilsData = pupilsData; // Save last valid data

                }
                else
                {
                    HandleMissingPupilData();
                }

                // The repaint request is posted to the main thread, where the canvas view is
                // updated.
                Device.BeginInvokeOnMainThread(() => canvasView.InvalidateSurface());
            }
        }

        /// <summary>
        /// Updates the pupil data.
        /// </summary>
        /// <param name="pupilsData">The pupils data.</param>
        private void UpdatePupilData(PupilsData pupilsData)
        {
            // These flags feed DrawEyes, which draws a circle only for the eye that is missing.
            leftPupilPresent = pupilsData.leftPupilPresent;
            rightPupilPresent = pupilsData.rightPupilPresent;
            UpdateFaceImagePosition(pupilsData);
            hasValidPupilData = true;
        }

        /// <summary>
        /// Updates the face image position based on the pupils data.
        /// </summary>
        /// <param name="pupilsData">The pupils data.</param>
        private void UpdateFaceImagePosition(PupilsData pupilsData)
        {
            // angle stays 0 and scale stays lastScale unless the two-pupil path sets them, so
            // single-pupil samples pull the rotation back toward level.
            float faceCenterX = 0;
            float faceCenterY = 0;
            float angle = 0;
            float scale = lastScale;

            if(_isIntelligazeMode) 
            { 
                // Intelligaze Y values are flipped before use; for example, 0.2 becomes 0.8.
                pupilsData.leftPupilY = 1 - pupilsData.leftPupilY;
                pupilsData.rightPupilY = 1-pupilsData.rightPupilY;
            }
            // Pupils are scaled by lastCanvasWidth/Height and the face center is divided by the
            // same values afterwards, so the stored center is back in 0..1 units. With the 100
            // defaults, an x of 0.4 becomes 40 and then 0.4 again.
            pupilsData.leftPupilX = pupilsData.leftPupilX * lastCanvasWidth;
            pupilsData.leftPupilY = pupilsData.leftPupilY * lastCanvasHeight;
            pupilsData.rightPupilX = pupilsData.rightPupilX * lastCanvasWidth;
            pupilsData.rightPupilY = pupilsData.rightPupilY * lastCanvasHeight;

            // Intelligaze always takes the two-pupil path, even when a pupil is flagged absent.
            if ((pupilsData.leftPupilPresent && pupilsData.rightPupilPresent) ||   _isIntelligazeMode)
            {
                UpdateBothPupils(pupilsData, ref faceCenterX, ref faceCenterY, ref scale, ref angle);
                
            }
            else if (pupilsData.leftPupilPresent || pupilsData.rightPupilPresent)
            {
                UpdateSinglePupil(pupilsData, ref faceCenterX, ref faceCenterY);
            }
            else
            {
                // Without any pupil, the previous smoothed values are kept unchanged.
                return;
            }

            float normalizedFaceCenterX = faceCenterX / lastCanvasWidth;
            float normalizedFaceCenterY = faceCenterY / lastCanvasHeight;

            // The first sample after start or after a reset is taken as is, so the face snaps into
            // place instead of gliding in from stale values.
            if (!_smoothingInitialized)
            {
                _smoothedFaceCenterX = normalizedFaceCenterX;
                _smoothedFaceCenterY = normalizedFaceCenterY;
                _smoothedAngle = angle;
                _smoothedScale = scale;
                _smoothingInitialized = true;
            }
            else
            {
                _smoothedFaceCenterX += _smoothingFactor * (normalizedFaceCenterX - _smoothedFaceCenterX);
                _smoothedFaceCenterY += _smoothingFactor * (normalizedFaceCenterY - _smoothedFaceCenterY);
                _smoothedAngle += _smoothingFactor * (angle - _smoothedAngle);
                _smoothedScale += _smoothingFactor * (scale - _smoothedScale);
            }
            lastFaceCenterX = _smoothedFaceCenterX;
            lastFaceCenterY = _smoothedFaceCenterY;
            lastAngle = _smoothedAngle;
            // lastScale is overwritten here, so the distance-based value set in the event handler
            // acts only as the smoothing target.
            lastScale = _smoothedScale;
        }

        /// <summary>
        /// Face center is the midpoint of the pupils, the eye distance is horizontal only, and the
        /// angle is atan2 in radians. For example, left (30,50) and right (70,60) give center
        /// (50,55), distance 40 and an angle of about 0.245 rad (14°).
        /// </summary>
        private void UpdateBothPupils(PupilsData pupilsData, ref float faceCenterX, ref float faceCenterY, ref float scale, ref float angle)
        {
            float eyeCenterX = (pupilsData.leftPupilX + pupilsData.rightPupilX) / 2;
            float eyeCenterY = (pupilsData.leftPupilY + pupilsData.rightPupilY) / 2;
            float eyeDistance = Math.Abs(pupilsData.leftPupilX - pupilsData.rightPupilX);
            lastEyeDistance = eyeDistance;
            faceCenterX = eyeCenterX;
            faceCenterY = eyeCenterY + yFaceOffset;
            angle = (float)Math.Atan2(pupilsData.rightPupilY - pupilsData.leftPupilY, pupilsData.rightPupilX - pupilsData.leftPupilX);
        }

        /// <summary>
        /// The center's Y is the visible pupil's Y; its X is shifted by half the last known eye
        /// distance. For example, a left pupil at x 60 with a distance of 40 gives 40, and a right
        /// pupil at 60 gives 80.
        /// </summary>
        private void UpdateSinglePupil(PupilsData pupilsData, ref float faceCenterX, ref float faceCenterY)
        {
            float pupilX = pupilsData.leftPupilPresent ? pupilsData.leftPupilX : pupilsData.rightPupilX;
            float pupilY = pupilsData.leftPupilPresent ? pupilsData.leftPupilY : pupilsData.rightPupilY;

            faceCenterY = pupilY + yFaceOffset;

            faceCenterX = pupilsData.leftPupilPresent ? (pupilX - lastEyeDistance / 2) : (pupilX + lastEyeDistance / 2);
        }

        /// <summary>
        /// Switches the display mode between live image and schematic image.
        /// </summary>
        private void SwitchMode()
        {
            // Ignored in Intelligaze mode; otherwise it flips the static flag shared by all
            // instances.
            if (!_isIntelligazeMode)
            {
                isLiveImageMode = !isLiveImageMode;
            }
        }

        /// <summary>
        /// Handles the scenario where pupil data is missing.
        /// </summary>
        private void HandleMissingPupilData()
        {
            // Reset to 0 whenever a sample with a pupil arrives. Misses 1 through 5 reuse the
            // saved sample, and the 6th hides the face.
            missingPupilDataCount++;

            // If we are within tolerance, use last valid data
            if (missingPupilDataCount <= framesOfTolerance)
            {
                // If the saved sample itself had no pupil, the face is hidden at once, even within
                // the tolerance.
                if (lastValidPupilsData.leftPupilPresent || lastValidPupilsData.rightPupilPresent)
                {
                    UpdateFaceImagePosition(lastValidPupilsData);
                    return;
                }
            }

            hasValidPupilData = false; // Invalidate data
            leftPupilPresent = false;
            rightPupilPresent = false;
            // Resetting smoothing makes the next valid sample snap the face into place.
            _smoothingInitialized = false;
        }



        /// <summary>
        /// Draws the schematic image.
        /// </summary>
        /// <param name="canvas">The canvas to draw on.</param>
        /// <param name="realCanvasWidth">The real width of the canvas.</param>
        /// <param name="realCanvasHeight">The real height of the canvas.</param>
        private void DrawSchematicMode(SKCanvas canvas, float realCanvasWidth, float realCanvasHeight)
        {
            // Keeps the offscreen buffer 480 wide with the canvas aspect ratio, regardless of the
            // size SizeChanged last set.
            EnsureOffscreenCanvasInitialized(realCanvasWidth, realCanvasHeight);

            // Example: a 1920x1080 canvas gives a 480x270 buffer, so with lastScale 1 the scale is
            // 1 * 0.3 * 270/350 ≈ 0.231 and the face is about 51x59.
            float finalScale = CalculateFinalScale();
            float faceWidth = _faceWidth * finalScale;
            float faceHeight = _faceHeight * finalScale;

            // Clears to transparent so only the face shows over the main background. Save and
            // Restore keep this frame's translate and rotate from piling onto the next frame.
            offscreenCanvas.Clear();
            offscreenCanvas.Save();

            TransformOffscreenCanvas(faceWidth, faceHeight);

            var (faceBitmap, eyePaint) = DetermineFaceAndEyeColor();

            DrawFace(faceBitmap, faceWidth, faceHeight);
            DrawEyes(finalScale, faceWidth, faceHeight, eyePaint);

            offscreenCanvas.Restore();

            ScaleAndTranslateToMainCanvas(canvas, realCanvasWidth, realCanvasHeight);
        }

        private void EnsureOffscreenCanvasInitialized(float realCanvasWidth, float realCanvasHeight)
        {
            // The height check uses the same int truncation as the bitmap constructor, so an
            // unchanged canvas does not rebuild the buffer each frame.
            if (offscreenBitmap == null || offscreenBitmap.Width != offScreenCanvasResolution || offscreenBitmap.Height != (int)(offScreenCanvasResolution * realCanvasHeight / realCanvasWidth))
            {
                InitializeOffscreenCanvas(offScreenCanvasResolution, offScreenCanvasResolution * realCanvasHeight / realCanvasWidth);
            }
        }

        private float CalculateFinalScale()
        {
            var minDimension = Math.Min(offscreenBitmap.Width, offscreenBitmap.Height);
            return lastScale * additionalScale * (minDimension / faceSize);
        }

        private void TransformOffscreenCanvas(float faceWidth, float faceHeight)
        {
            // Moving the origin to the buffer center makes the face, drawn centered on the origin,
            // rotate about its own center; lastAngle is converted from radians to degrees.
            offscreenCanvas.Translate(offscreenBitmap.Width / 2, offscreenBitmap.Height / 2);
            offscreenCanvas.RotateDegrees(lastAngle * (float)(180.0 / Math.PI));
        }

        private (SKBitmap faceBitmap, SKPaint eyePaint) DetermineFaceAndEyeColor()
        {
            // Red is tested first, so a center near an edge is red even though it also lies within
            // the yellow band.
            if (lastFaceCenterX < offCenterToRedFace || lastFaceCenterX > 1f - offCenterToRedFace ||
                lastFaceCenterY < offCenterToRedFace || lastFaceCenterY > 1f - offCenterToRedFace)
            {
                return (faceBitmapRed, eyePaintRed);
            }
            if (lastFaceCenterX < offCenterToYellowFace || lastFaceCenterX > 1f - offCenterToYellowFace ||
                lastFaceCenterY < offCenterToYellowFace || lastFaceCenterY > 1f - offCenterToYellowFace)
            {
                return (faceBitmapYellow, eyePaintYellow);
            }
            return (faceBitmapGreen, eyePaintGreen);
        }

        private void DrawFace(SKBitmap faceBitmap, float faceWidth, float faceHeight)
        {
            if (faceBitmap != null)
            {
                // A rectangle centered on the transformed origin, so the face sits at the buffer
                // center.
                SKRect destRect = new SKRect(-faceWidth / 2, -faceHeight / 2, faceWidth / 2, faceHeight / 2);
                offscreenCanvas.DrawBitmap(faceBitmap, destRect);
            }
        }

        private void DrawEyes(float finalScale, float faceWidth, float faceHeight, SKPaint eyePaint)
        {
            // Circle radius scales with the face; a circle is drawn only over an eye whose pupil
            // is absent.
            float eyeSize = 15f * finalScale;

            if (!leftPupilPresent)
            {
                float leftEyeX = -faceWidth / 2 + lEyePointX * finalScale;
                float leftEyeY = -faceHeight / 2 + lEyePointY * finalScale;
                offscreenCanvas.DrawCircle(leftEyeX, leftEyeY, eyeSize, eyePaint);
            }

            if (!rightPupilPresent)
            {
                float rightEyeX = -faceWidth / 2 + rEyePointX * finalScale;
                float rightEyeY = -faceHeight / 2 + rEyePointY * finalScale;
                offscreenCanvas.DrawCircle(rightEyeX, rightEyeY, eyeSize, eyePaint);
            }
        }

        private void ScaleAndTranslateToMainCanvas(SKCanvas canvas, float realCanvasWidth, float realCanvasHeight)
        {
            // Example: a 1920x1080 canvas and a 480x270 buffer give a scale of 4. A center of
            // (0.5,0.5) maps to (960,540), so the translate is 960/4-240 = 0 and 540/4-135 = 0,
            // and the buffer covers the canvas exactly.
            float scaleX = realCanvasWidth / offscreenBitmap.Width;
            float scaleY = realCanvasHeight / offscreenBitmap.Height;
            canvas.Save();
            canvas.Scale(scaleX, scaleY);

            float destX = (lastFaceCenterX * realCanvasWidth);
            float destY = (lastFaceCenterY * realCanvasHeight);

            canvas.Translate(destX / scaleX - offscreenBitmap.Width / 2, destY / scaleY - offscreenBitmap.Height / 2);

            // In the scaled space this rectangle is the destination, the same size as the buffer,
            // so the buffer is drawn 1:1 before the canvas scale enlarges it.
            SKRect sourceRect = new SKRect(0, 0, offscreenBitmap.Width, offscreenBitmap.Height);
            canvas.DrawBitmap(offscreenBitmap, sourceRect);
            canvas.Restore();
        }

        /// <summary>
        /// Loaded once in InitAsync and shared by every instance.
        /// </summary>
        private static SKBitmap faceBitmapGreen;
        private static SKBitmap faceBitmapYellow;
        private static SKBitmap faceBitmapRed;
        private SKBitmap offscreenBitmap;
        private SKCanvas offscreenCanvas;

        /// <summary>
        /// Fill paints for the eye circles, chosen together with the face bitmap of the same color
        /// band.
        /// </summary>
        SKPaint eyePaintGreen = new SKPaint
        {
            Color = new SKColor(0xD4, 0xE9, 0xCE), // green
            Style = SKPaintStyle.Fill
        };

        SKPaint eyePaintYellow = new SKPaint
        {
            Color = new SKColor(0xF2, 0x9C, 0x1B), // yellow
            Style = SKPaintStyle.Fill
        };

        SKPaint eyePaintRed = new SKPaint
        {
            Color = new SKColor(0xFC, 0x37, 0x0F), // red
            Style = SKPaintStyle.Fill
        };

        /// <summary>
        /// Starts at 1, and is re-seeded from the first sample once smoothing is initialized.
        /// </summary>
        private float _smoothedScale = 1.0f;
        /// <summary>
        /// Used only to scale pupil coordinates and the face center in UpdateFaceImagePosition.
        /// </summary>
        private float lastCanvasWidth = 100;
        private float lastCanvasHeight = 100;

        /// <summary>
        /// Draws the live image mode.
        /// </summary>
        /// <param name="canvas">The canvas to draw on.</param>
        /// <param name="info">The image information.</param>
        private void DrawLiveImageMode(SKCanvas canvas, SKImageInfo info)
        {
            if (bitmap is null)
            {
                return;
            }

            //keep aspectRatio
            var scale = Math.Min((float)info.Width / bitmap.Width, (float)info.Height / bitmap.Height);
            // The image is centered horizontally but top-aligned, pushed down by DMonitorYOffset
            // in the same scale as the image.
            float yOffset = AppViewModel.App.DMonitorYOffset * scale;


            var x = (info.Width - scale * bitmap.Width) / 2;
            var y = 0 + yOffset;
            var destRect = new SKRect(x, y, x + scale * bitmap.Width, y + scale * bitmap.Height);


            canvas.DrawBitmap(bitmap, destRect);
        }

        /// <summary>
        /// Updates the canvas image from a byte array.
        /// </summary>
        /// <param name="imageData">The image data as a byte array.</param>
        private void UpdateCanvasImageFromByteArray(byte[] imageData)
        {
            // A null array is ignored, so the previous frame stays on screen.
            if (imageData != null)
            {
                SKBitmap decoded;
                using (var memoryStream = new SKMemoryStream(imageData))
                {
                    // The previous bitmap is disposed on the main thread once replaced. If decoding
                    // fails, bitmap may become null and live mode draws nothing.
                    decoded = SKBitmap.Decode(memoryStream);
                }

                // Swapping and disposing on the main thread keeps them in sequence with painting
                // on that thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var previous = bitmap;
                    bitmap = decoded;
                    previous?.Dispose();
                    canvasView.InvalidateSurface();
                });
            }
        }

        private void CheckIntelligazeMode()
        {
            try
            {
                // Any failure while resolving the settings, or a missing container, leaves the
                // mode false.
                var currentUserSettings = App.Container?.Resolve<ICurrentStateService>()?.CurrentUserSettings;
                if (currentUserSettings != null)
                {
                    _isIntelligazeMode = currentUserSettings.OcularParameters.SelectedEyeTracker == EyeTrackers.Intelligaze;
                }
            }
            catch
            {
                _isIntelligazeMode = false;
            }
        }


        /// <summary>
        /// Releases all resources used by this IControl instance.
        /// </summary>
        public void Dispose()
        {
            // Detaches every handler InitAsync attached; otherwise longer-lived publishers would
            // keep this control referenced and calling back.
            this.SizeChanged -= DMonitor_SizeChanged;
            canvasView.PaintSurface -= CanvasView_PaintSurface;
            AppViewModel.App.DMonitorImageDataChanged -= AppViewModel_ImageDataChanged;
            PupilsDataChanged -= ConsoleLinker_PupilsDataChanged;
            UserSettingsViewModel.UserSettingsViewClosed -= Instance_SettingsFromPlayerExited;
            MessagingCenter.Unsubscribe<PcControlPlugin>(this, "DeviceControl_ChangeDMonitorMode");

            // The bound view model is disposed with the control.
            var viewModel = BindingContext as DMonitorViewModel;
            if (viewModel != null)
            {
                viewModel.Dispose();
                viewModel = null;
            }
        }

        /// <summary>
        /// Gets the class instance.
        /// </summary>
        /// <returns>The DMonitor class instance.</returns>
        public object GetClassInstance()
        {
            // Returns whatever DependencyService resolves for DMonitor, not necessarily this
            // instance.
            return DependencyService.Get<DMonitor>();
        }

    }
}
