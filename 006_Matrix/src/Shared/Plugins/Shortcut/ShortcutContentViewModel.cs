/*
 * Content view model of the shortcut plugin, typed on ShortcutConfiguration; its constructors
 * either use the base defaults or forward an optional content query, includes and NoSetCurrent
 * flag.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System;
using System.Linq.Expressions;

namespace Matrix.Shared.Plugins.Shortcut
{
    public class ShortcutContentViewModel : VMPluginContent<ShortcutConfiguration>
    {
        public ShortcutContentViewModel()
        {
        }

        public ShortcutContentViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {
        }
    }
}
