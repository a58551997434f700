using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using System;
using System.Linq.Expressions;

namespace Matrix.Shared.Plugins.Text
{
    /// <summary>
    /// This is the content view model for the text plugin, typed to TextConfiguration. The
    /// constructors only pass the query, the includes and the NoSetCurrent flag through to the
    /// base.
    /// </summary>
    public class TextPluginContentViewModel : VMPluginContent<TextConfiguration>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public TextPluginContentViewModel()
        { }

        /// <summary>
        /// Full featured constructor for Query, Includes, NoSetCurrent in a single constructor
        /// </summary>
        /// <param name="query">Query Expression/Filter</param>
        /// <param name="Includes">Content Includes</param>
        /// <param name="NoSetCurrent">Don't set the current collection item</param>
        public TextPluginContentViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false)
           : base(query, Includes, NoSetCurrent)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ViewModel">
        /// Child viewModel model with query and include definitions</param>
        public TextPluginContentViewModel(ViewModelBase<Content> ViewModel)
            : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        { }
    }
}
