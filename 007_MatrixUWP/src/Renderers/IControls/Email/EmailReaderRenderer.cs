/*
 * Hosts an email's HTML body in a WebView2 with scripting and web messages turned off, and keeps
 * it in step with the selected message. When an EmailReader is attached, the renderer creates one
 * web view and waits for its core to start. It then hands the view to the control as
 * EmailBodyView, shows the current message's HTML, and subscribes to the helper's
 * SelectedMessageChanged event and to the "SetFocus" message. Later selections arrive through the
 * event handler and go through DisplayHtml. Detaching the element removes both subscriptions,
 * closes the web view and clears it from the control.
 */
using System;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Events;
using Matrix.View.Controls.IControls.DEmail.EmailReader;
using Microsoft.UI.Xaml.Controls;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using WebView2 = Microsoft.UI.Xaml.Controls.WebView2;
using MailMessage = Matrix.Shared.Utility.EmailHelper.MailMessage;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Controls.IControls.DEmail.EmailReader.EmailReader), typeof(Matrix.UWP.Renderers.IControls.Email.EmailReaderRenderer))]
namespace Matrix.UWP.Renderers.IControls.Email
{
    using View = Xamarin.Forms.View;

    public class EmailReaderRenderer : ViewRenderer<View, FrameworkElement>
    {
        #region -- Private Properties --

        /// <summary>
        /// The one web view this renderer owns; it is null before the first attach and after a
        /// detach.
        /// </summary>
        private WebView2 _contentWebView { get; set; }

        #endregion

        #region -- Overrided Helper Methods --

        /// <summary>
        /// Because this is async void, the framework continues before the web view has finished
        /// starting, and the rest of the attach path runs later as a continuation.
        /// </summary>
        protected override async void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            View newView = e.NewElement;

            if (newView is EmailReader emailReaderView)
            {
                if (_contentWebView == null)
                {
                    var webView = new WebView2();
                    _contentWebView = webView;
                    await webView.EnsureCoreWebView2Async();
                    // While the await was pending, a detach may have closed the view and nulled
                    // the field. In that case the field no longer points at this view, so the
                    // method returns without configuring or wiring a closed control.
                    if (_contentWebView != webView)
                    {
                        return;
                    }
                    _contentWebView.CoreWebView2.Settings.IsScriptEnabled = false;
                    _contentWebView.CoreWebView2.Settings.IsWebMessageEnabled = false;
                }

                // Wraps the native web view as a Xamarin view so the shared control can place it
                // in its layout.
                emailReaderView.EmailBodyView = _contentWebView.ToView();

                if (emailReaderView.BindingContext is EmailReaderViewModel emailReaderVM)
                {
                    // If any link in the chain is missing, the result is null, and DisplayHtml
                    // turns that into an empty page.
                    string htmlContent = emailReaderVM?.SelectedMailMessage?.MimeMessage?.HtmlBody;

                    DisplayHtml(htmlContent);

                    if (emailReaderVM.CurrentIControlHelper != null)
                    {
                        emailReaderVM.CurrentIControlHelper.SelectedMessageChanged += CurrentIControlHelper_SelectedMessageChanged;
                    }
                }

                // A "SetFocus" message from any PluginBase sender moves keyboard focus into the
                // web view.
                MessagingCenter.Subscribe<PluginBase>(this, "SetFocus", s =>
                {
                    SetFocus();
                });
            }
            else
            {
                // Cleanup runs only when there is no new element; a change to an element that is
                // not an EmailReader leaves the existing state alone.
                if (e.NewElement == null)
                {
                    if (e.OldElement is EmailReader oldEmailReaderView)
                    {
                        MessagingCenter.Unsubscribe<PluginBase>(this, "SetFocus");

                        if (oldEmailReaderView.BindingContext is EmailReaderViewModel emailReaderVM)
                        {
                            if (emailReaderVM.CurrentIControlHelper != null)
                            {
                                emailReaderVM.CurrentIControlHelper.SelectedMessageChanged -= CurrentIControlHelper_SelectedMessageChanged;
                            }
                        }

                        if (_contentWebView != null)
                        {
                            // Clearing the field also makes a still-pending attach return at its
                            // identity check after the await.
                            _contentWebView.Close();
                            _contentWebView = null;
                        }

                        oldEmailReaderView.EmailBodyView = null;
                    }

                }
            }
        }

        #endregion

        #region -- Event Handling Methods --

        private void CurrentIControlHelper_SelectedMessageChanged(object sender, ItemEventArgs e)
        {
            // Items that are not a MailMessage, or have no MimeMessage, are ignored, so the
            // previous body stays on screen.
            var newMailMessage = e.Item as MailMessage;

            if ((newMailMessage != null) && (newMailMessage.MimeMessage != null))
            {
                var htmlContent = newMailMessage.MimeMessage.HtmlBody;
                DisplayHtml(htmlContent);
            }
        }

        #endregion

        #region -- Public Methods --

        public void DisplayHtml(string htmlContent)
        {
            // A null body becomes an empty string, so NavigateToString always gets a string and
            // shows a blank page.
            if (htmlContent == null)
            {
                htmlContent = string.Empty;
            }

            // If the web view was never created or has already been closed, the call is skipped.
            _contentWebView?.NavigateToString(htmlContent);
        }

        private void SetFocus()
        {
            this._contentWebView.Focus(FocusState.Programmatic);
        }

        #endregion
    }
}
