namespace Matrix.Shared.Plugins.HomeAutomation
{
    using System;
    using System.Linq.Expressions;

    using Matrix.Shared.Models;
    using Matrix.Shared.ViewModels;

    /// <summary/>
    public class HomeAutomationContentViewModel : VMPluginContent<HomeAutomationConfiguration>
    {
        #region Methods

        /// <summary/>
        public HomeAutomationContentViewModel()
        {
        }

        /// <summary/>
        public HomeAutomationContentViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false)

            : base(query, Includes, NoSetCurrent)
        {
        }
        #endregion
    }
}
