using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Matrix.Shared.ViewModels
{
    /// <summary>
    /// Only ImagePath5 raises PropertyChanged; changes to every other property stay invisible to
    /// bindings.
    /// </summary>
    public class UserSymbol : ILetterTable, INotifyPropertyChanged, ISymbol
    {
        /// <summary>
        /// Input Language
        /// </summary>
        public Language WordLanguage { get; set; }

        /// <summary>
        /// Input Word Name
        /// </summary>
        public string Word { get; set; }

        /// <summary>
        /// Input Number of usage for this Item
        /// </summary>
        public int UseStats { get; set; }

        /// <summary>
        /// Input Time and Date
        /// </summary>
        public string TimeStamp { get; set; }

        /// <summary>
        /// Input Image Path
        /// </summary>
        public string ImagePath { get; set; }

        public string ImagePath2 { get; set; }

        public string ImagePath3 { get; set; }

        public string ImagePath4 { get; set; }

        private string _imagePath5;
        public string ImagePath5
        {
            get
            {
                return _imagePath5;
            }
            set
            {
                // The equality check keeps a repeated assignment from raising a second
                // notification.
                if (_imagePath5 != value)
                {
                    _imagePath5 = value;
                    OnPropertyChanged();//Here the difference
                }
            }
        }

        /// <summary>
        /// Input Synonimous
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Changing events
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when there is changes
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
