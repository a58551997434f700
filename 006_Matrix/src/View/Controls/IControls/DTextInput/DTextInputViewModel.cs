/*
 * Supplies a view model for a text-input plugin whose configuration is a TextBoxPath holding one
 * path string. The constructors pass the query, includes and no-set-current flag to the
 * VMPluginContent base, and Init only sets up the static commands.
 */
using Autofac;
using PCLStorage;
using Matrix.Shared;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.ViewModels;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using SkiaSharp;
using System.IO;
using Xamarin.Forms;
using System.Dynamic;

namespace Matrix.View.Controls.IControls.DTextInput
{
    public class DTextInputViewModel : VMPluginContent<TextBoxPath>
    {
        /// <summary>
        /// The default query x =&gt; false matches no Content, and NoSetCurrent is true.
        /// </summary>
        public DTextInputViewModel() : base(x => false, null, true)
        {
        }

        public DTextInputViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {

        }

        /// <summary>
        /// Reuses another view model's query, includes and flag.
        /// </summary>
        public DTextInputViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }

        public override void Init()
        {
            InitStaticCommands();
        }
    }

    public class TextBoxPath : ConfigBase
    {
        private string _Path;
        public string Path {
            get { return _Path; }
            set
            {
                var oldValue = _Path;
                _Path = value;
                // Raises a change notification only when the value actually changes, passing the
                // previous value; assigning an equal string raises nothing.
                if (oldValue != value)
                {
                    OnPropertyChanged(oldValue, "Path");
                }
            }
        }

        public TextBoxPath()
        {

        }
    }
}
