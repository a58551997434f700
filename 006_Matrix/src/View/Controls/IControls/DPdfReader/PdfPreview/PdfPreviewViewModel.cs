/*
 * View model for one PDF preview list item that attaches a file to its current content and hands
 * it to a PDF helper shared through the player service. Init reuses that helper, or creates it
 * once, before the base initialisation runs. The "SetPdfPreviewCurrentValue" message attaches a
 * file to the matching content and shows its name. The "DisplayPdf" message from a plugin pushes
 * that file into the shared helper and sends "DisplayPdf" again from this view model. Subscribe
 * and unsubscribe use the same message names and argument types, so they must stay paired.
 */
using Autofac;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.DPdfReader;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Storage;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.DPdfReader.PdfPreview
{
    public class PdfPreviewViewModel : ListItemIControlViewModelBase<PdfPreviewConfiguration>
    {
        public ICurrentStateService CurrentStateService => App.Container.Resolve<ICurrentStateService>();
        private PdfHelper _currentIControlHelper;
        public PdfHelper CurrentIControlHelper
        {
            get => _currentIControlHelper;
            set
            {
                // Also assigns the helper to IControlHelperBase, so the base class and
                // OnCurrentChange work on the same instance; assigning the same helper again does
                // nothing.
                if (_currentIControlHelper == value)
                    return;
                _currentIControlHelper = value;
                this.IControlHelperBase = value;
            }
        }

        private string _fileName;
        public string FileName
        {
            get => _fileName;
            set
            {
                // The old value is read before the assignment so that OnPropertyChanged receives
                // it.
                var oldValue = _fileName;
                if (_fileName == value)
                    return;
                _fileName = value;
                OnPropertyChanged(oldValue, nameof(FileName));
            }
        }

        /// <summary>
        /// The query x =&gt; false matches no content, and NoSetCurrent is passed as true.
        /// </summary>
        public PdfPreviewViewModel() : base(x => false, null, true)
        {

        }

        public PdfPreviewViewModel(System.Linq.Expressions.Expression<Func<Content, bool>> query = null, Shared.ViewModels.Includes<Content> Includes = null, bool NoSetCurrent = false)
            : base(query, Includes, NoSetCurrent)
        {
        }

        public PdfPreviewViewModel(ViewModelBase<Content> ViewModel)
            : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }

        public override void Init()
        {
            // The helper is created only when none exists yet, so every preview after the first
            // reuses it.
            if (AppViewModel.App.PlayerService.CurrentPdfHelper == null)
                AppViewModel.App.PlayerService.CurrentPdfHelper = new PdfHelper();
            this.CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentPdfHelper;
            base.Init();
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            var id = ID;
            MessagingCenter.Subscribe<IControlsHelper, Dictionary<object, object>>(this, "SetPdfPreviewCurrentValue",
                (s, args) =>
                {
                    this.AutoSetCurrentValue(args);
                });

            MessagingCenter.Subscribe<PluginBase, string>(this, "DisplayPdf", SetCurrentPdfFile);
        }

        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            var id = ID;
            MessagingCenter.Unsubscribe<IControlsHelper, Dictionary<object, object>>(this, "SetPdfPreviewCurrentValue");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "DisplayPdf");
        }

        public override void AutoSetCurrentValue(object args)
        {
            var CurrentValueAndFileName = args as Dictionary<object, object>;
            if (CurrentValueAndFileName == null)
                return;
            var arr = CurrentValueAndFileName.Keys;
            if (!arr.Any())
                return;
            // Only the first key is checked; the cast to dynamic lets an object key be compared
            // with the ID, e.g. key 5 with Current.ID 5 matches.
            if ((dynamic)arr.FirstOrDefault() == this.Current?.ID)
            {
                this.CurrentValue.AssociatedItem = CurrentValueAndFileName.Values.First();
                this.CurrentValue.IsAutoConfigurated = true;
                // FileName changes only for a StorageFile or a CrossFileInfo; any other item
                // leaves the previous name in place.
                if (this.CurrentValue.AssociatedItem is StorageFile sf)
                {
                    FileName = sf.Name;
                }
                else if (this.CurrentValue.AssociatedItem is CrossFileInfo cf)
                {
                    FileName = cf.Name;
                }
            }
        }

        public void SetCurrentPdfFile(PluginBase plugin, string ObjectCurrentValue)
        {
            // Only the preview whose content belongs to the current cell reacts; every other
            // instance returns.
            if (this.Current.Cell_ID != CurrentStateService.CurrentCell.ID)
                return;

            var CurrentFile = CurrentValue.AssociatedItem;
            // A JObject is turned into a CrossFileInfo by serialising it to JSON text and reading
            // that text back.
            if (CurrentFile is JObject)
                CurrentFile = JsonConvert.DeserializeObject<CrossFileInfo>(CurrentFile.ToString());

            this.CurrentIControlHelper.CurrentPdfFile = CurrentFile;
            // The message goes out before LastSelectedContentId is updated, so its handlers still
            // see the previously selected content ID.
            MessagingCenter.Send(this, "DisplayPdf");
            this.CurrentIControlHelper.LastSelectedContentId = Current.ID;
        }

        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            // The helper's list item content type is stored as the last content type before the
            // base class handles the change.
            IControlHelperBase.IControlsHelper.LastContentType = CurrentIControlHelper.ListItemContentType;
            base.OnCurrentChange(oldValue, newValue);
        }


        public override void Dispose()
        {

            base.Dispose();
        }
    }

    public class PdfPreviewConfiguration : ListItemIControlConfiguration
    {

        public PdfPreviewConfiguration() : base()
        {

        }
    }
}
