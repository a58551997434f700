/*
 * View model for DCamera content: each constructor hands a content query, includes and the
 * NoSetCurrent flag to VMPluginContent, and one copies all three from another view model.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.ViewModels;
using System;
using System.Linq.Expressions;

namespace Matrix.View.Controls.IControls.DCamera
{
    public class DCameraViewModel : VMPluginContent<DCameraConfiguration>
    {
        /// <summary>
        /// The parameterless form uses a query that matches no Content and sets NoSetCurrent.
        /// </summary>
        public DCameraViewModel() : base(x => false, NoSetCurrent: true) { }
        public DCameraViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false)
            : base(query, Includes, NoSetCurrent) { }
        public DCameraViewModel(ViewModelBase<Content> ViewModel)
            : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent) { }
    }
}
