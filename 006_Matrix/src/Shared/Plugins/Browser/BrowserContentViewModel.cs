/*
 * Binds the base plugin-content view model to BrowserConfiguration; both constructors only forward
 * to the base, the second passing the query, includes and no-set-current flag through unchanged.
 */
using System;
using System.Linq.Expressions;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;

namespace Matrix.Shared.Plugins.Browser
{
    public class BrowserContentViewModel : VMPluginContent<BrowserConfiguration>
    {
        public BrowserContentViewModel() : base() { }
        public BrowserContentViewModel(Expression<Func<Content, bool>> query = null,
                                       Includes<Content> Includes = null,
                                       bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {
        }
    }
}
