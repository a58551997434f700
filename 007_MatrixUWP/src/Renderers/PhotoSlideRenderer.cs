/*
 * Shows one bitmap at a time from the current user's folder under Pictures, Matrix, Profiles, and
 * steps through them on "CA_NextPic" and "CA_PrevPic" messages from plugins. OnElementChanged
 * builds that folder chain, decodes non-empty files newest first into PicturesCollection, and adds
 * the canvas to the element's grid. It subscribes to the messages only after that. BrowsePictures
 * moves _imageIndex and requests a redraw, and the paint handler draws the bitmap at that index
 * centred. When an element is replaced, the subscriptions and paint handler are removed before
 * anything is re-attached.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autofac;
using Matrix.Shared;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Plugins;
using Matrix.View.Controls.IControls.PhotoSlide;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Windows.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Controls.IControls.PhotoSlide.PhotoSlide), typeof(Matrix.UWP.Renderers.PhotoSlideRenderer))]
namespace Matrix.UWP.Renderers
{
    public class PhotoSlideRenderer : ViewRenderer<PhotoSlide, Windows.UI.Xaml.Controls.Panel>
    {
        private SKCanvasView _canvasView;
        /// <summary>
        /// Position in PicturesCollection of the bitmap shown; starts at 0, the newest file.
        /// </summary>
        private int _imageIndex;

        public StorageFolder UserImagesFolder { get; private set; }
        public string UserImagesFolderPath { get; } = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
        public StorageFolder MatrixPicturesFolder { get; private set; }
        public StorageFolder MatrixProfilesPicturesFolder { get; private set; }
        public StorageFolder MatrixProfilesUserPicturesFolder { get; private set; }
        public ObservableCollection<SKBitmap> PicturesCollection { get; private set; }
        /// <summary>
        /// Resolved from the app container when the renderer is built; the current user's name
        /// names the per-user folder.
        /// </summary>
        private ICurrentStateService CurrentStateService = Matrix.App.Container.Resolve<ICurrentStateService>();

        protected async override void OnElementChanged(ElementChangedEventArgs<PhotoSlide> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null)
            {
                UnsubscribeFromMessaging();
                // Detaching first keeps the reused canvas from carrying the handler twice after
                // the re-attach below.
                _canvasView.PaintSurface -= CanvasViewOnPaintSurface;
            }

            var photoSlideControl = e.NewElement;
            if (photoSlideControl != null)
            {
                _canvasView = _canvasView ?? new SKCanvasView();
                _canvasView.PaintSurface += CanvasViewOnPaintSurface;

                UserImagesFolder = await StorageFolder.GetFolderFromPathAsync(UserImagesFolderPath);
                MatrixPicturesFolder = await UserImagesFolder.CreateFolderAsync("Matrix", CreationCollisionOption.OpenIfExists);
                MatrixProfilesPicturesFolder = await MatrixPicturesFolder.CreateFolderAsync("Profiles", CreationCollisionOption.OpenIfExists);
                // Each user gets their own subfolder, created on first use.
                MatrixProfilesUserPicturesFolder = await MatrixProfilesPicturesFolder.CreateFolderAsync(CurrentStateService.CurrentUser.Name, CreationCollisionOption.OpenIfExists);

                var files = await MatrixProfilesUserPicturesFolder.GetFilesAsync();
                var filesOrderByDate = files.OrderByDescending(f => f.DateCreated.DateTime).ToList();

                // An existing collection is kept, so loading for a later element appends to it.
                PicturesCollection = PicturesCollection ?? new ObservableCollection<SKBitmap>();

                // An exception while opening or decoding stops the loop but keeps bitmaps already
                // added; the canvas is still shown.
                try
                {
                    foreach (var file in filesOrderByDate)
                    {
                        using (var stream = await file.OpenAsync(FileAccessMode.Read))
                        {
                            if (stream.AsStreamForRead().Length != 0)
                            {
                                var img = SKBitmap.FromImage(SKImage.FromEncodedData(new SKManagedStream(stream.AsStreamForRead())));
                                PicturesCollection.Add(img);
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.Message);
                }

                // Places the canvas in the grid's first column and row.
                e.NewElement.Children.Add(_canvasView, 0, 0);

                // Subscribing last means navigation is handled only once the collection is filled.
                SubscribeToMessaging();
            }
        }

        private void SubscribeToMessaging()
        {
            // BrowsePictures switches on the string argument, not the subscribed name, so senders
            // must also pass "CA_NextPic" or "CA_PrevPic" as the argument.
            MessagingCenter.Subscribe<PluginBase, string>(this, "CA_NextPic", (s, m) => BrowsePictures(s, m));
            MessagingCenter.Subscribe<PluginBase, string>(this, "CA_PrevPic", (s, m) => BrowsePictures(s, m));
        }

        private void UnsubscribeFromMessaging()
        {
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "CA_NextPic");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "CA_PrevPic");
        }

        private void BrowsePictures(PluginBase plBase, string message)
        {
            try
            {
                switch (message)
                {
                    case "CA_NextPic":
                        // Advances only below the last index: with three pictures the index goes
                        // 0, 1, 2 and stays at 2; an empty collection gives -1 here, so nothing
                        // moves.
                        if (_imageIndex < PicturesCollection.Count - 1)
                        {
                            _imageIndex += 1;
                            _canvasView.InvalidateSurface();
                        }

                        break;
                    case "CA_PrevPic":
                        if (_imageIndex >= 0)
                        {
                            // Steps back but not below 0: from 2 it goes to 1, then 0, then stays
                            // 0 while still redrawing.
                            _imageIndex = _imageIndex > 0 ? _imageIndex -= 1 : 0;
                            _canvasView.InvalidateSurface();
                        }
                        break;
                }
            }
            catch (Exception e)
            { }
        }

        private void CanvasViewOnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                var surface = e.Surface;
                var info = e.Info;
                var canvas = surface.Canvas;

                canvas.Clear();

                // On an empty collection the indexer throws and the catch leaves the surface just
                // cleared.
                var image = PicturesCollection[_imageIndex];
                // Same centring as the single photo: offsets are half the size difference,
                // integer-divided.
                canvas.DrawBitmap(image, info.Width / 2 - image.Width / 2, info.Height / 2 - image.Height / 2);
            }
            catch (Exception e1)
            {
            }
        }
    }
}
