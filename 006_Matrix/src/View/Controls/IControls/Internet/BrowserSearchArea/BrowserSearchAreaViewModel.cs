/*
 * View model for the browser search area, tying the control to one InternetHelper shared through
 * the player service.
 */
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Interfaces;
using System.Linq.Expressions;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using System;

namespace Matrix.View.Controls.IControls.Internet.BrowserSearchArea
{
    public class BrowserSearchAreaViewModel : VMPluginContent<BrowserSearchAreaConfiguration>
    {
        public InternetHelper CurrentIControlHelper;
        /// <summary>
        /// Default construction passes a query that is false for every Content, no includes, and
        /// NoSetCurrent set to true.
        /// </summary>
        public BrowserSearchAreaViewModel() : base(x => false, null, true)
        {
        }
        public BrowserSearchAreaViewModel(Expression<Func<Content, bool>> query = null,
                                      Includes<Content> Includes = null,
                                      bool NoSetCurrent = false) :
            base(query, Includes, NoSetCurrent)
        {
        }

        /// <summary>
        /// Copies Query, Includes and NoSetCurrent from an existing view model.
        /// </summary>
        public BrowserSearchAreaViewModel(ViewModelBase<Content> ViewModel) :
            this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }

        public override void Init()
        {
            // The helper is created only when none exists, so every view model initialised
            // afterwards reuses the same instance held by PlayerService.
            if (AppViewModel.App.PlayerService.CurrentInternetHelper == null)
                AppViewModel.App.PlayerService.CurrentInternetHelper = new InternetHelper();

            CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentInternetHelper;
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
