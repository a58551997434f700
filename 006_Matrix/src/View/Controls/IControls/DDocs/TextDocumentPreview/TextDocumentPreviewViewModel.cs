/*
 * Runs the text document preview as a list-item view model over Content. Init resolves the
 * current-state service and gets the TextDocumentsHelper stored on the player service, creating it
 * if absent, before base initialization. Through MessagingCenter,
 * "SetTextDocumentPreviewCurrentValue" attaches a file to the current value and sets FileName.
 * "DisplayTextDocument" then pushes that file into the shared helper. The unsubscribe calls must
 * use the same message names and type arguments as the subscriptions.
 */
using Matrix.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Xamarin.Forms;
using System.Windows.Input;
using Matrix.Shared.Utility;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Windows.Storage;
using Autofac;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility.Events;
using System.ComponentModel;
using Matrix.Shared.Interfaces.Services;

namespace Matrix.View.Controls.IControls.DDocs.TextDocumentPreview
{
    public class TextDocumentPreviewViewModel : ListItemIControlViewModelBase<TextDocumentPreviewConfiguration>
    {

        #region Properties

        private TextDocumentsHelper _currentIControlHelper;

        public TextDocumentsHelper CurrentIControlHelper
        {
            get
            {
                return _currentIControlHelper;
            }

            set
            {
                if (_currentIControlHelper == value)
                    return;
                _currentIControlHelper = value;
                // Mirrors the helper into IControlHelperBase, so base-class code and
                // OnCurrentChange work on the same instance.
                this.IControlHelperBase = value;
            }
        }

        

        #endregion

        private ICurrentStateService CurrentStateService;
        string _fileName;
        public string FileName
        {
            get { return _fileName; }
            set
            {
                // The old value is captured before assignment so the change notification can carry
                // it.
                var oldValue = _fileName;
                if (_fileName == value)
                    return;
                _fileName = value;
                OnPropertyChanged(oldValue, nameof(FileName));
            }
        }

        #region Costruttori
        /// <summary>
        /// Passes a query that matches no content, no includes, and NoSetCurrent set to true.
        /// </summary>
        public TextDocumentPreviewViewModel() : base(x => false, null, true) { }

        public TextDocumentPreviewViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {

        }

        public TextDocumentPreviewViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {

        }
        #endregion


        #region Metodi
        public override void Init()
        {
            CurrentStateService = App.Container.Resolve<ICurrentStateService>();
            // The helper is created only once and kept on the player service, so every preview
            // view model initialized afterwards shares its document state.
            if (AppViewModel.App.PlayerService.CurrentTextDocumentsHelper == null)
                AppViewModel.App.PlayerService.CurrentTextDocumentsHelper = new TextDocumentsHelper();
            CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentTextDocumentsHelper;

            base.Init();
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            MessagingCenter.Subscribe<IControlsHelper,Dictionary<object,object>>(this, "SetTextDocumentPreviewCurrentValue", (s,args) =>
            {
                AutoSetCurrentValue(args);
            });
            MessagingCenter.Subscribe<PluginBase,string>(this, "DisplayTextDocument", SetCurrentTextDocument);
        }

        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<IControlsHelper,Dictionary<object,object>>(this, "SetTextDocumentPreviewCurrentValue");
            MessagingCenter.Unsubscribe<PluginBase,string>(this, "DisplayTextDocument");
        }


        public override void AutoSetCurrentValue(dynamic args)
        {
            var dict = args as Dictionary<object, object>;
            if (dict == null)
                return;
            if(!dict.Any())
                return;
            // Only the first dictionary entry is read: with {42: file} and Current.ID 42, the file
            // becomes the associated item; a key of 7 changes nothing.
            if (((dynamic)dict.FirstOrDefault().Key == Current?.ID))
            {
                CurrentValue.AssociatedItem = dict.First().Value;
                CurrentValue.IsAutoConfigurated = true;
                // FileName is taken from a StorageFile or a CrossFileInfo; any other item type
                // leaves FileName unchanged.
                if (CurrentValue.AssociatedItem is Windows.Storage.StorageFile && CurrentValue.AssociatedItem != null)
                    FileName = ((Windows.Storage.StorageFile)CurrentValue.AssociatedItem).Name;
                else if (CurrentValue.AssociatedItem is CrossFileInfo && CurrentValue.AssociatedItem != null)
                    FileName = ((CrossFileInfo)CurrentValue.AssociatedItem).Name;
            }
        }

        public void SetCurrentTextDocument(PluginBase sender, string evntData)
        {
            // Ignores the message unless this content belongs to the current cell;
            // CurrentStateService is only set in Init, so Init must run before this message
            // arrives.
            if (Current.Cell_ID != CurrentStateService.CurrentCell.ID)
                return;
            var value = CurrentValue.AssociatedItem;
            // An item held as a JObject is turned into a CrossFileInfo by reparsing its JSON text.
            if (value is JObject)
                value = JsonConvert.DeserializeObject<CrossFileInfo>(value.ToString());
            // TempDocument is cleared before the new document is set, and the content ID is
            // recorded as the last selection.
            CurrentIControlHelper.TempDocument = null;
            CurrentIControlHelper.CurrentDocument = value;
            CurrentIControlHelper.LastSelectedContentId = Current.ID;
        }

        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            // Records the helper's list-item content type on the shared IControlsHelper before the
            // base class handles the change.
            this.IControlHelperBase.IControlsHelper.LastContentType = CurrentIControlHelper.ListItemContentType;
            base.OnCurrentChange(oldValue, newValue);
        }



        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
