/*
 * Shows a PdfView's Source in a WebView2 owned by this renderer, created for the first attached
 * element and placed as that view's Content. Each attach navigates to the current Source and moves
 * the SourceChanged subscription from the old view to the new one, so later changes also navigate.
 */
using Matrix;
using Matrix.UWP;
using Matrix.View.Controls;
using Microsoft.UI.Xaml.Controls;
using System;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;

[assembly: ExportRenderer(typeof(PdfView), typeof(Matrix.UWP.Renderers.PdfViewRenderer))]
namespace Matrix.UWP.Renderers
{
    public class PdfViewRenderer : Xamarin.Forms.Platform.UWP.ViewRenderer<Xamarin.Forms.View, Windows.UI.Xaml.FrameworkElement>
    {
        #region Fields

        WebView2 currentPdfViewer { get; set; }

        #endregion

        public PdfViewRenderer()
        { }


        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement is PdfView oldPdfView)
            {
                oldPdfView.SourceChanged -= PdfView_SourceChanged;
            }

            if (e.NewElement is PdfView newPdfView)
            {
                // Created once per renderer and reused if the element is replaced.
                if (currentPdfViewer == null)
                {
                    currentPdfViewer = new WebView2();
                    newPdfView.Content = currentPdfViewer.ToView();
                }

                
                Navigate(newPdfView.Source);
                newPdfView.SourceChanged += PdfView_SourceChanged; 
            }

        }

        
        private void PdfView_SourceChanged(object sender, string e)
        {
            Navigate(e);
        }

        async void Navigate(string uri = null)
        {
            try
            {
                await currentPdfViewer.EnsureCoreWebView2Async();
                currentPdfViewer.Source = new Uri(uri);
            }
            catch (UriFormatException)
            {
                try
                {
                    currentPdfViewer.Source = new Uri("file:///");
                }
                catch (UriFormatException)
                {

                }
            }
            catch (Exception)
            {
            }

        }

    }
}
