/*
 * Holds the DDocs panel's settings: whether prediction is on, the chosen language and an untyped
 * current request. The first two setters store the new value and pass the old one to
 * OnPropertyChanged only when it differs.
 */
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;

namespace Matrix.View.Controls.IControls.DDocs
{
    public class DDocsConfiguration : ConfigBase
    {
        private bool _predictionEnabled;
        private Languages _selectedLanguage;

        public bool PredictionEnabled
        {
            get => _predictionEnabled;
            set
            {
                bool changed = _predictionEnabled != value;
                bool oldValue = _predictionEnabled;
                _predictionEnabled = value;
                if (changed)
                {
                    OnPropertyChanged(oldValue, nameof(PredictionEnabled));
                }
            }
        }

        public Languages? SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                // Compares by reference, so a different Languages instance with identical contents
                // still counts as a change and raises the notification.
                bool changed = !ReferenceEquals(_selectedLanguage, value);
                Languages oldValue = _selectedLanguage;
                _selectedLanguage = value;
                if (changed)
                {
                    OnPropertyChanged(oldValue, nameof(SelectedLanguage));
                }
            }
        }

        public object? CurrentRequest {get;set;}
    }
}
