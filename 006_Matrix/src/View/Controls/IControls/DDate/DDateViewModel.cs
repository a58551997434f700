/*
 * View model for the date control. It exposes today's date as a long string, and after Init it
 * speaks that date when a "ReadDate" message arrives from a PluginBase sender. Dispose removes
 * that subscription.
 */
using System;
using System.Linq.Expressions;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.DDate
{
    public class DDateViewModel : VMPluginContent<DDateConf>
    {
        /// <summary>
        /// Recomputed from DateTime.Today on every read and formatted with the current culture, so
        /// it follows midnight changes.
        /// </summary>
        public string LongDate { get { return DateTime.Today.ToLongDateString(); } }

        #region Constructors
        /// <summary>
        /// The query x =&gt; false matches no Content, and true is passed for NoSetCurrent.
        /// </summary>
        public DDateViewModel() : base(x => false, null, true) { }

        public DDateViewModel(Expression<Func<Content, bool>> query = null,
                              Includes<Content> Includes = null,
                              bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent) { }

        /// <summary>
        /// Copies the query, includes and NoSetCurrent flag from another view model.
        /// </summary>
        public DDateViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent) { }

        #endregion

        #region Init & Read Date

        public override void Init()
        {
            base.Init();

            // The subscription is tied to this instance and stays active until the matching
            // Unsubscribe in Dispose.
            MessagingCenter.Subscribe<PluginBase>(this, "ReadDate", (s) => { ReadDate(); });
        }

        void ReadDate()
        {
            // ITextToSpeech is resolved on each call, so a platform implementation must be
            // registered with DependencyService.
            DependencyService.Get<ITextToSpeech>().Speak(LongDate);
        }

        #endregion Init

        #region IDisposable implementation

        public override void Dispose()
        {
            base.Dispose();

            MessagingCenter.Unsubscribe<PluginBase>(this, "ReadDate");
        }

        #endregion
    }
}
