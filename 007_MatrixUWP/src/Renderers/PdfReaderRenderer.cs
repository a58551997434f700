/*
 * Shows a PdfReader's document in one WebView2 held in App.PdfWebView and shared by every
 * PdfReaderRenderer, keeping its Source and the view model's CurrentPdfSourcePath in step both
 * ways. Attaching sets up the web view, a Source callback, navigation and events; detaching
 * removes them. Focus loss or a SetFocus message puts focus back on the web view.
 */
using System;
using Matrix.View.Controls;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Input;
using Xamarin.CommunityToolkit.Core;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using Matrix.Shared.Plugins;
using Matrix.View.Controls.IControls.DPdfReader.PdfReader;
using Microsoft.UI.Xaml.Controls;
using Matrix.UWP;

[assembly: ExportRenderer(typeof(Matrix.View.Controls.IControls.DPdfReader.PdfReader.PdfReader), typeof(Matrix.UWP.Renderers.PdfReaderRenderer))]
namespace Matrix.UWP.Renderers
{
    internal partial class PdfReaderRenderer : ViewRenderer<Xamarin.Forms.View, FrameworkElement>
    {
        /// <summary>
        /// Wraps the shared web view as a Forms view, or returns null while none has been created.
        /// </summary>
        public Xamarin.Forms.View ToView()
        {
            Xamarin.Forms.View view = null;

            if (App.PdfWebView != null)
            {
                view = App.PdfWebView.ToView();
            }

            return view;
        }
        private PdfReader _pdfReaderControl { get; set; }
        private PdfReaderViewModel _pdfReaderVM { get; set; }
        private string absoluteUri => App.PdfWebView?.Source?.AbsoluteUri;
        /// <summary>
        /// Token from RegisterPropertyChangedCallback, kept so the callback can be removed from the
        /// shared web view when the element is replaced.
        /// </summary>
        private long _sourceCallbackToken { get; set; }

        public PdfReaderRenderer()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Un-Register for events.
                UnsubscribeFromMessaging();

                UnhookEvents();

                // The web view outlives this renderer, so the Source callback must be removed or
                // it would keep calling into this renderer.
                App.PdfWebView?.UnregisterPropertyChangedCallback(Microsoft.UI.Xaml.Controls.WebView2.SourceProperty, _sourceCallbackToken);
            }

            if (e.NewElement is PdfReader view)
            {
                if (App.PdfWebView == null)
                {
                    App.PdfWebView = new Microsoft.UI.Xaml.Controls.WebView2();
                }

                _sourceCallbackToken = App.PdfWebView.RegisterPropertyChangedCallback(Microsoft.UI.Xaml.Controls.WebView2.SourceProperty, SourceChangedCallback);
                _pdfReaderControl = view;

                if (view.BindingContext is PdfReaderViewModel pdfVM)
                {
                    _pdfReaderVM = pdfVM;
                }
                else
                {
                    // Without a PdfReaderViewModel there is nothing to load, so no events are
                    // hooked and PdfDisplayingView is left unset.
                    return;
                }

                if (!String.IsNullOrEmpty(_pdfReaderVM?.CurrentPdfSourcePath))
                {
                    // Skips navigation when the shared web view already shows this path, for
                    // example when a new renderer attaches to the same document.
                    if (_pdfReaderVM?.CurrentPdfSourcePath != App.PdfWebView?.Source?.ToString())
                    {
                        Navigate(_pdfReaderVM.CurrentPdfSourcePath);
                    }
                }

                Xamarin.Forms.View currentPdfView = this.ToView();
                _pdfReaderControl.PdfDisplayingView = currentPdfView;

                HookEvents();

                SubscribeToMessaging();
            }
        }


        void SubscribeToMessaging()
        {
            // Any PluginBase sender that publishes SetFocus moves focus to the web view.
            MessagingCenter.Subscribe<PluginBase>(this, "SetFocus", (n) =>
            {
                SetFocus();
            });
        }

        void HookEvents()
        {
            _pdfReaderVM.CurrentPdfSourcePathChanged += _pdfReaderVM_CurrentPdfSourcePathChanged;
            LostFocus += PdfReaderRenderer_LostFocus;
            LosingFocus += PdfReaderRenderer_LosingFocus;
        }

        void UnhookEvents()
        {
            if (_pdfReaderVM != null)
                _pdfReaderVM.CurrentPdfSourcePathChanged -= _pdfReaderVM_CurrentPdfSourcePathChanged;
            LostFocus -= PdfReaderRenderer_LostFocus;
            LosingFocus -= PdfReaderRenderer_LosingFocus;
        }

        void UnsubscribeFromMessaging()
        {
            MessagingCenter.Unsubscribe<PluginBase>(this, "SetFocus");
        }


        void PdfReaderRenderer_LosingFocus(UIElement sender, LosingFocusEventArgs args)
        {
            SetFocus();
        }

        void PdfReaderRenderer_LostFocus(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        /// <summary>
        /// Queues the focus call on the dispatcher instead of running it inside the focus event;
        /// any exception is swallowed, so focus handling does not throw.
        /// </summary>
        async void SetFocus()
        {
            try
            {
                await Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () => { App.PdfWebView?.Focus(FocusState.Programmatic); });
            }
            catch(Exception)
            {
                return;
            }
        }


        /// <summary>
        /// Navigates to uri, or to the view model's CurrentPdfSourcePath when uri is blank. Callers
        /// here pass only the first argument, so the view model's current value is what gets
        /// loaded.
        /// </summary>
        async void Navigate(string browserVmCurrentUri, string uri = null)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                uri = _pdfReaderVM.CurrentPdfSourcePath;
                if(string.IsNullOrWhiteSpace(uri))
                {
                    return;
                }
            }

            try
            {
                await App.PdfWebView.EnsureCoreWebView2Async();
                App.PdfWebView.Source = new Uri(uri);
            }
            catch (UriFormatException)
            {
                try
                {
                    App.PdfWebView.Source = new Uri("file:///");
                }
                catch (UriFormatException)
                {

                }
            }
        }

        private void _pdfReaderVM_CurrentPdfSourcePathChanged(object sender, Matrix.Shared.Utility.Events.PropertyValueChangedEventArgs<string> e)
        {
            this.Navigate(e.NewValue);
        }

        private void SourceChangedCallback(DependencyObject sender, DependencyProperty dp)
        {
            if(dp == Microsoft.UI.Xaml.Controls.WebView2.SourceProperty)
            {
                SetCurrentPdfSourcePath();
            }
        }

        private void SetCurrentPdfSourcePath()
        {
            // If there is no change of source, or if the BindingContext is null, then return out of this method.
            if ((absoluteUri == _pdfReaderVM?.CurrentPdfSourcePath) || (_pdfReaderVM == null))
            {
                return;
            }
            // Pushes the web view's address into the view model. Once both hold the same address,
            // the check above returns, which ends the round trip between Source changes and path
            // changes.
            _pdfReaderVM.SetCurrentPdfSourcePathFromStringCommand?.Execute(absoluteUri);
            
        }
    }
}
