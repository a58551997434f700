/*
 * Content view model of the test plugin, typed on MyModel. Besides a parameterless constructor and
 * one taking an optional query, includes and flag, it can be built from another content view model
 * by copying its Query, Includes and NoSetCurrent into the base.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System;
using System.Linq.Expressions;

namespace Matrix.Shared.Plugins.PluginTest
{
    public class PluginTestContentViewModel : VMPluginContent<MyModel>
    {
        public PluginTestContentViewModel()
        {
        }

        public PluginTestContentViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {
        }

        public PluginTestContentViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }
    }
}
