/*
 * Plugin view model that passes its filter, include set and NoSetCurrent flag unchanged to the
 * generic ViewModelBase. The base owns loading, the item list and the current item, and
 * current-item changes go on to it.
 */
using Autofac;
using Matrix.Shared.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq.Expressions;
using Xamarin.Forms;

namespace Matrix.Shared.ViewModels
{
    using Plugin = Matrix.Shared.Models.Plugin;

    public class PluginViewModel : ViewModelBase<Plugin>
    {
        public PluginViewModel()
            : base()
        { }

        public PluginViewModel(
           Expression<Func<Plugin, bool>> query = null,
           Includes<Plugin> Includes = null,
           bool NoSetCurrent = false)
               : base(Query: query, Includes: Includes, NoSetCurrent: NoSetCurrent)
        {
        }

        public override void OnCurrentChange(Plugin oldValue, Plugin newValue)
        {
            var s = Guid.NewGuid().ToString();

            base.OnCurrentChange(oldValue, newValue);
        }
    }
}
