using Autofac;
using Matrix.Shared;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System;
using System.Linq.Expressions;

namespace Matrix.View.Controls.IControls.Phone.Messages.SmsPreview
{
    /// <summary>
    /// List item view model for text-message previews; keeps its own typed helper alongside the
    /// base helper reference.
    /// </summary>
    public class SmsPreviewViewModel : ListItemIControlViewModelBase<SmsPreviewConfiguration>
    {
        private SmsHelper _currentIControlHelper;
        public SmsHelper CurrentIControlHelper
        {
            get { return _currentIControlHelper; }
            set
            {
                // Assigning the same helper again is a no-op, so IControlHelperBase is only
                // rewritten when the helper actually changes.
                if (_currentIControlHelper == value)
                    return;
                _currentIControlHelper = value;
                IControlHelperBase = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmsPreviewViewModel"/> class.
        /// </summary>
        public SmsPreviewViewModel() : base(x => false, null, true) { }
        /// <summary>
        /// Parameterless construction passes a query that matches nothing and skips setting a
        /// current item.
        /// </summary>
        public SmsPreviewViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent) { }

        public SmsPreviewViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent) { }

        /// <summary>
        /// Init this instance.
        /// </summary>
        public override void Init()
        {
            // The SMS helper is assigned before base.Init, as the other previews do, so
            // OnCurrentChange finds it.
            CurrentIControlHelper = CurrentIControlHelper ?? new SmsHelper();
            base.Init();
        }

        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            // The base helper is re-pointed to the SMS helper that Init assigned before the base
            // handler runs.
            IControlHelperBase = CurrentIControlHelper;
            IControlHelperBase.IControlsHelper.LastContentType = CurrentIControlHelper.ListItemContentType;
            base.OnCurrentChange(oldValue, newValue);
        }

        public void OpenSms(string message)
        {
            // Only the "OpenSms" message is handled; any other text is ignored.
            if (message != "OpenSms")
                return;
            // Messages aimed at another cell are ignored, so only the preview belonging to the
            // current cell reacts.
            if (Current == null || Current.Cell_ID != App.Container.Resolve<ICurrentStateService>().CurrentCell.ID)
                return;
            _ = CurrentValue.AssociatedItem;
        }
    }
}
