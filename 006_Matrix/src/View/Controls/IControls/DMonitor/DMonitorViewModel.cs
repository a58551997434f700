/*
 * View model for the DMonitor control, built on VMPluginContent with DMonitorConfiguration as its
 * settings type. It adds no behaviour of its own: Init and Dispose only defer to the base.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.ViewModels;
using System;
using System.Linq.Expressions;

namespace Matrix.View.Controls.IControls.DMonitor
{
    public class DMonitorViewModel : VMPluginContent<DMonitorConfiguration>
    {
        /// <summary>
        /// Passes a query that rejects every Content item, no includes, and true for NoSetCurrent.
        /// </summary>
        public DMonitorViewModel() : base(x => false, null, true)
        {
            
        }
        public DMonitorViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {

        }

        /// <summary>
        /// Copies the query, includes and NoSetCurrent flag from an existing view model.
        /// </summary>
        public DMonitorViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {

        }

        public override void Init()
        {
            base.Init();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
