/*
 * View model of a phrase list item. It shares the player service's single TextHelper and enables
 * phrase auto-configuration on it. Its value is set from "SetPhrasePreviewCurrentValue" messages.
 * On a "WritePhrase" message, the item whose content belongs to the current cell passes its phrase
 * to the helper as a selection.
 */
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.DPrediction.PhrasePreview
{
    public class PhrasePreviewViewModel : ListItemIControlViewModelBase<PhrasePreviewConfiguration>
    {

        private TextHelper _currentIControlHelper;
        public TextHelper CurrentIControlHelper
        {
            get => _currentIControlHelper;
            set
            {
                if (_currentIControlHelper == value)
                {
                    return;
                }

                _currentIControlHelper = value;
                // The same helper is also stored in the base class property, which Init and
                // OnCurrentChange use.
                IControlHelperBase = value;
            }
        }

        public PhrasePreviewViewModel() : base(x => false, null, true)
        {

        }

        public PhrasePreviewViewModel(System.Linq.Expressions.Expression<Func<Shared.Models.Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {
        }

        public PhrasePreviewViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }

        public override void Init()
        {
            if (Shared.ViewModels.AppViewModel.App.PlayerService.CurrentTextHelper == null)
            {
                // The first preview to initialize creates the shared helper; later ones reuse it.
                Shared.ViewModels.AppViewModel.App.PlayerService.CurrentTextHelper = new TextHelper();
            }

            CurrentIControlHelper = Shared.ViewModels.AppViewModel.App.PlayerService.CurrentTextHelper;
            base.Init();

            // Enables phrase auto-configuration on the shared helper after base initialization;
            // the flag is only ever set to true here, never reset.
            if ((IControlHelperBase is TextHelper) && !(IControlHelperBase as TextHelper).CanSetAutoConfigurationForPhrases)
            {
                (IControlHelperBase as TextHelper).CanSetAutoConfigurationForPhrases = true;
            }
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            // A handler with these types and names must be removed in UnsubscribeFromMessaging
            // with the same types and names.
            MessagingCenter.Subscribe<IControlsHelper, Dictionary<object, object>>(this, "SetPhrasePreviewCurrentValue", (s, args) =>
            {
                AutoSetCurrentValue(args);
            });
            MessagingCenter.Subscribe<PluginBase, string>(this, "WritePhrase", (s, m) => {
                WritePhrase(m);
            });

        }

        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "WritePhrase");
            MessagingCenter.Unsubscribe<IControlsHelper, Dictionary<object, object>>(this, "SetPhrasePreviewCurrentValue");
        }

        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            // Records this view type as the last content type before the base handles the change.
            IControlHelperBase.IControlsHelper.LastContentType = "Matrix.View.Controls.IControls.DPrediction.PhrasePreview.PhrasePreview";
            base.OnCurrentChange(oldValue, newValue);
        }

        public void WritePhrase(string message)
        {
            // Only a message body of exactly "WritePhrase" is acted on.
            if (message != "WritePhrase")
            {
                return;
            }

            // Every preview receives the message, but only the one whose content sits in the
            // current cell continues.
            if (Current == null || Current.Cell_ID != App.Container.Resolve<Shared.Interfaces.Services.ICurrentStateService>().CurrentCell.ID)
            {
                return;
            }
            var _currentPhrase = CurrentValue.AssociatedItem;
            if (_currentPhrase is Newtonsoft.Json.Linq.JObject)
            {
                // A JObject value is parsed again from its JSON text before it is handed to the
                // helper.
                _currentPhrase = Newtonsoft.Json.JsonConvert.DeserializeObject<object>(_currentPhrase.ToString());
            }

            CurrentIControlHelper.SelectFromPreview(_currentPhrase);
            // The content ID is recorded after the selection is made.
            CurrentIControlHelper.LastSelectedContentId = Current.ID;
        }
    }

}
