/*
 * Loads every decodable, non-empty image file in the "Matrix" subfolder of the user's Pictures
 * folder into the view model helper's picture list, newest first, and paints the view model's
 * current item centred on a SkiaSharp canvas. OnElementChanged does the loading once an element
 * with a PhotoViewModel binding context arrives. It assigns the canvas as the element's content
 * only after every file has been read. The paint handler does not touch the list; it reads
 * CurrentValue.AssociatedItem on each redraw, so which picture appears is decided by the view
 * model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Windows.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using Matrix.UWP.Renderers;
using Matrix.View.Controls.IControls.Photos.Photo;
using Matrix.View.Controls.IControls.Photos;
using System.Linq;
using Matrix.View.Controls.IControls;
using SkiaSharp;
using SkiaSharp.Views.Forms;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Controls.IControls.Photos.Photo.Photo), typeof(Matrix.UWP.Renderers.PhotoRenderer))]
namespace Matrix.UWP.Renderers
{
    public class PhotoRenderer : ViewRenderer<Photo, Windows.UI.Xaml.Controls.Panel>
    {
        private SKCanvasView _canvasView;
        private Photo _control => Element;
        /// <summary>
        /// Re-read from Element on each access; yields null when the binding context is not a
        /// PhotoViewModel.
        /// </summary>
        private PhotoViewModel _controlVM => Element?.BindingContext as PhotoViewModel;

        protected async override void OnElementChanged(ElementChangedEventArgs<Photo> e)
        {
            base.OnElementChanged(e);

            // The canvas is reused across element changes, so the detach below removes the handler
            // from the same instance it was added to.
            _canvasView = _canvasView ?? new SKCanvasView();

            if (e.OldElement != null)
                _canvasView.PaintSurface -= _canvasView_PaintSurface;

            if (e.NewElement != null)
            {
                var currentControl = e.NewElement;
                if (currentControl != null)
                {
                    var currentControlVM = _controlVM;
                    // Without a PhotoViewModel nothing is attached, loaded or shown.
                    if (currentControlVM != null)
                    {
                        _canvasView.PaintSurface += _canvasView_PaintSurface;

                        var picturesFolder = await StorageFolder.GetFolderFromPathAsync(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));

                        // OpenIfExists creates the folder on first use and reuses it afterwards.
                        var folder = await picturesFolder.CreateFolderAsync("Matrix", CreationCollisionOption.OpenIfExists);
                        var files = await folder.GetFilesAsync();
                        // Newest creation time first, so the first bitmap appended is the most
                        // recent file.
                        var filesOrderByDate = files.OrderByDescending(f => f.DateCreated.DateTime).ToList();

                        ((IControlHelperBase)currentControlVM.CurrentIControlHelper).ListFromUserSettings = ((IControlHelperBase)currentControlVM.CurrentIControlHelper).ListFromUserSettings ?? new List<object>();

                        foreach (var file in filesOrderByDate)
                        {
                            using (var stream = await file.OpenAsync(FileAccessMode.Read))
                            {
                                // Zero-length files are skipped, and data SkiaSharp cannot decode
                                // yields null and is skipped below.
                                if (stream.AsStreamForRead().Length != 0)
                                {
                                    var encodedImage = SKImage.FromEncodedData(new SKManagedStream(stream.AsStreamForRead()));
                                    if (encodedImage == null)
                                        continue;
                                    var img = SKBitmap.FromImage(encodedImage);

                                    // The pictures list is created lazily, and
                                    // ListFromUserSettings is pointed at that same list after each
                                    // add; three decodable files give a three-item list with the
                                    // newest at index 0.
                                    currentControlVM.CurrentIControlHelper.pictures = (List<object>)currentControlVM.CurrentIControlHelper.pictures ?? new List<object>();
                                    ((List<object>)currentControlVM.CurrentIControlHelper.pictures).Add(img);
                                    ((IControlHelperBase)currentControlVM.CurrentIControlHelper).ListFromUserSettings = (List<object>)currentControlVM.CurrentIControlHelper.pictures;
                                }
                            }
                        }
                        // Set only after the loop, so the canvas appears once all files are
                        // loaded.
                        e.NewElement.Content = _canvasView;
                    }
                }
            }
        }

        private void _canvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            try
            {
                var image = _controlVM.CurrentValue.AssociatedItem as SKBitmap;
                // A null or non-bitmap current value returns before Clear, leaving the previous
                // frame.
                if (image == null)
                    return;

                var surface = e.Surface;
                var info = e.Info;
                var canvas = surface.Canvas;

                canvas.Clear();
                // Centres with integer division: a 400x300 bitmap on an 800x600 surface is drawn
                // at (200,150); a larger bitmap gets negative offsets and is cropped evenly.
                canvas.DrawBitmap(image, info.Width / 2 - image.Width / 2, info.Height / 2 - image.Height / 2);
            }
            catch (System.Exception e1)
            {

            }
        }
    }
}
