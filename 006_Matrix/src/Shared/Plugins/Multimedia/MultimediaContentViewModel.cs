/*
 * Content view model for multimedia configurations in which both constructors defer to the base.
 * The second passes on an optional content filter, the includes and the no-set-current flag.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.MatrixSettings;
using Matrix.Shared.ViewModels;
using System;
using System.Linq.Expressions;

namespace Matrix.Shared.Plugins.Multimedia
{
    public class MultimediaContentViewModel : VMPluginContent<MultimediaConfiguration>
    {
        public MultimediaContentViewModel() : base()
        {

        }

        public MultimediaContentViewModel(Expression<Func<Models.Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false)
            : base(query, Includes, NoSetCurrent)
        {

        }
    }
}
