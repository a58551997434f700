/*
 * View model for the document control; it adds only constructors over the list-item base, typed to
 * DDocsConfiguration.
 */
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using System;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.DDocs
{
    public class DDocsViewModel : ListItemIControlViewModelBase<DDocsConfiguration>
    {
        /// <summary>
        /// The query matches no content, so this instance starts with nothing loaded.
        /// </summary>
        public DDocsViewModel() : base(x => false) { }
        public DDocsViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent) { }
        /// <summary>
        /// Copies the query, includes and NoSetCurrent flag of an existing view model.
        /// </summary>
        public DDocsViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent) { }
    }
}
