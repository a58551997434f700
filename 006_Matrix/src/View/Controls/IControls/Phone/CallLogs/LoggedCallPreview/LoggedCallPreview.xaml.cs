/*
 * Shows a preview of one logged call. Its XAML elements (a call-type image and date, contact and
 * call-time labels) get their values through bindings. The player assigns the view model through
 * the IPlayerIControl binding context. Dispose detaches those bindings and disposes the view
 * model.
 */
using System.Threading.Tasks;

using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   [Description("it-IT", "Visualizza l'anteprima di un una chiamata del registro chiamate.")]
   [Description("us-US", "Shows an logged call preview of the call logs.")]
   [EditorIControl(typeof(LoggedCallPreviewConfiguration), typeof(LoggedCallPreviewViewModel), null, 1)]
   public partial class LoggedCallPreview : IControlBase, IPlayerIControl
   {
      #region IPlayerIControl

      #region Var
      #endregion

      #region Prop
      #endregion

      #region Builders
      #endregion

      #region overrides
      /// <summary>
      /// Explicit interface member that forwards to the Forms BindingContext, so a context set
      /// through IPlayerIControl is the same one the XAML bindings read.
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
      #endregion

      #region Event Handlers
      #endregion

      #region  Public Ffunctions
      #endregion

      #region  Private Functions
      #endregion

      #region Commands
      #endregion

      #endregion

      public LoggedCallPreview()
      {
         InitializeComponent();
         // The returned Task is not awaited; with an empty body it completes at once.
         InitAsync();
      }

      public override void Dispose()
      {
         // Bindings are removed before the view model is disposed, so the elements stop tracking
         // it first.
         base.RemoveBinding(BackgroundColorProperty);
         CallTypeEmbeddedImage.RemoveBinding(EmbeddedImage.EmbeddedImageSourceProperty);
         DateLabel.RemoveBinding(Label.TextProperty);
         DateLabel.RemoveBinding(Label.TextColorProperty);
         DateLabel.RemoveBinding(Label.FontFamilyProperty);
         DateLabel.RemoveBinding(Label.FontSizeProperty);
         ContactInfoLabel.RemoveBinding(Label.TextProperty);
         ContactInfoLabel.RemoveBinding(Label.TextColorProperty);
         ContactInfoLabel.RemoveBinding(Label.FontFamilyProperty);
         ContactInfoLabel.RemoveBinding(Label.FontSizeProperty);
         CallTimeLabel.RemoveBinding(Label.TextProperty);
         CallTimeLabel.RemoveBinding(Label.TextColorProperty);
         CallTimeLabel.RemoveBinding(Label.FontFamilyProperty);
         CallTimeLabel.RemoveBinding(Label.FontSizeProperty);
         // Only a LoggedCallPreviewViewModel context is disposed; a null or other context is left
         // untouched. Setting vm to null clears only this local, not BindingContext.
         if (BindingContext is LoggedCallPreviewViewModel vm)
         {
            vm.Dispose();
            vm = null;
         }
      }

      public async Task InitAsync()
      {
      }
   }
}
