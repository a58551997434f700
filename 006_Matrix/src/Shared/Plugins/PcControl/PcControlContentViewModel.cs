/*
 * Binds the plugin content view model base to PcControlConfiguration and adds no behaviour of its
 * own. Both constructors pass straight to the base, and the second forwards an optional content
 * filter, includes and the no-set-current flag.
 */
using System;
using System.Linq.Expressions;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Utility;
using Xamarin.Forms;

namespace Matrix.Shared.Plugins.PcControl
{
    public class PcControlContentViewModel : VMPluginContent<PcControlConfiguration>
    {
        public PcControlContentViewModel() : base() { }
        
        public PcControlContentViewModel(Expression<Func<Content, bool>> query = null,
            Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent) { }
    }
}
