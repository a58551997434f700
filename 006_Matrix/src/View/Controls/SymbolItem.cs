/*
 * Change-notifying model for one symbol: the word, a usage count, up to five image paths, an
 * alias, a language and a timestamp kept as text. Each property setter except WordLanguage stores
 * the value and then raises PropertyChanged with its own name. It does so even when the new value
 * equals the old one, so bound views refresh on every assignment.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Matrix.View.Controls
{
    public class SymbolItem : INotifyPropertyChanged, ISymbol
    {
        #region data

        private string _word;

        private int _useStats;

        private string _imagepath;

        private string _imagepath2;

        private string _imagepath3;

        private string _imagepath4;

        private string _imagepath5;

        private string _alias;

        private string _timeStamp;

        #endregion data

        #region properties

        public string Word
        {
            get => _word;
            set
            {
                _word = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Plain integer counter. Each assignment notifies, so a bound count updates as it changes.
        /// </summary>
        public int UseStats
        {
            get => _useStats;
            set
            {
                _useStats = value;
                OnPropertyChanged();
            }
        }

        public string ImagePath
        {
            get => _imagepath;
            set
            {
                _imagepath = value;
                OnPropertyChanged();
            }
        }

        public string ImagePath2
        {
            get => _imagepath2;
            set
            {
                _imagepath2 = value;
                OnPropertyChanged();
            }
        }

        public string ImagePath3
        {
            get => _imagepath3;
            set
            {
                _imagepath3 = value;
                OnPropertyChanged();
            }
        }

        public string ImagePath4
        {
            get => _imagepath4;
            set
            {
                _imagepath4 = value;
                OnPropertyChanged();
            }
        }

        public string ImagePath5
        {
            get => _imagepath5;
            set
            {
                _imagepath5 = value;
                OnPropertyChanged();
            }
        }

        public string Alias
        {
            get => _alias;
            set
            {
                _alias = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The only property that raises no PropertyChanged. Bound views don't see changes to it
        /// until another property notifies.
        /// </summary>
        public Language WordLanguage { get; set; }

        /// <summary>
        /// Stored and handed back as text. It is never parsed here, so its format is whatever the
        /// caller supplies.
        /// </summary>
        public string TimeStamp
        {
            get => _timeStamp;
            set
            {
                _timeStamp = value;
                OnPropertyChanged();
            }
        }

        #endregion properties

        #region OnRefresh

        /// <summary>
        /// Null until someone subscribes. The null-conditional call in OnPropertyChanged makes
        /// raising it a no-op in that case.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no argument, CallerMemberName fills in the calling property's name, for example
        /// "Alias" from the Alias setter. Callers can also pass any name explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion OnRefresh
    }
}
