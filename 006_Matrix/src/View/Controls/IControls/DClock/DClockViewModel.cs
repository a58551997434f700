/*
 * Keeps a short time string current for the clock label and speaks it on request. Init sets the
 * first value, starts a one-second timer and subscribes to "ReadTime" messages from PluginBase
 * senders. Dispose reverses this by stopping the timer and unsubscribing. Ticks keep repeating
 * only while _canRecurring stays true.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using System;
using System.Globalization;
using System.Linq.Expressions;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.DClock
{
    public class DClockViewModel : VMPluginContent<DClockConf>
    {
        private string _stringTime;
        public string StringTime
        {
            get => _stringTime;
            set
            {
                string oldValue = _stringTime;
                // Ticks arrive every second, but the short time text usually changes once a
                // minute, so most ticks exit here without raising a change.
                if (oldValue == value) return;
                _stringTime = value;
                OnPropertyChanged(oldValue);
            }
        }
        private bool _canRecurring
        {
            get;
            set;
        }

        /// <summary>
        /// Passes a query that matches no Content, no includes, and true for NoSetCurrent.
        /// </summary>
        public DClockViewModel() : base(x => false, null, true)
        {
        }

        public DClockViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {
        }

        /// <summary>
        /// Builds a new instance from another view model's query, includes and NoSetCurrent flag.
        /// </summary>
        public DClockViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }

        public override void Init()
        {
            base.Init();
            Device.BeginInvokeOnMainThread(new Action(() =>
            {
                // ToShortTimeString follows the current culture's short time pattern, for example
                // 14:05 or 2:05 PM.
                StringTime = DateTime.Now.ToShortTimeString().ToString(CultureInfo.InvariantCulture);
            }));
            
            // The timer's first tick comes one second later, so the value set above covers the
            // start.
            StartClock();

            MessagingCenter.Subscribe<PluginBase>(this, "ReadTime", new Action<PluginBase>((s) => { ReadTime(); }), null);
        }

        public void StartClock()
        {
            _canRecurring = true;
            // The timer repeats only while this callback returns true.
            Device.StartTimer(TimeSpan.FromSeconds(1), () => { 
                Device.BeginInvokeOnMainThread(new Action(() =>
                {
                    StringTime = DateTime.Now.ToShortTimeString().ToString(CultureInfo.InvariantCulture);
                }));
                return _canRecurring;
            });
        }
        private void ReadTime()
        {
            // Speaks the text as last displayed. An ITextToSpeech implementation must be
            // registered with DependencyService.
            DependencyService.Get<ITextToSpeech>().Speak(StringTime);
        }

        public void StopClock() { _canRecurring = false; }

        public override void Dispose()
        {
            base.Dispose();
            // This only clears the flag, so one more tick can still run before the timer ends.
            StopClock();
            MessagingCenter.Unsubscribe<PluginBase>(this, "ReadTime");
        }
    }
}
