/*
 * Holds prediction settings, the selected language and number of suggested words. Each setter
 * reports the previous value to OnPropertyChanged only when the value actually changes.
 */
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;

public class PredictionConf : ConfigBase
{
    private Languages _selectedLanguage;
    public Languages SelectedLanguage
    {
        get => _selectedLanguage;
        set
        {
            // Assigning the current value raises no change notification.
            if (_selectedLanguage != value)
            {
                var oldvalue = _selectedLanguage;
                _selectedLanguage = value;
                OnPropertyChanged(oldvalue, nameof(SelectedLanguage));
            }
        }
    }
    private int _suggestedWordsNumber;

    public int SuggestedWordsNumber
    {
        get => _suggestedWordsNumber;
        set
        {
            if (_suggestedWordsNumber != value)
            {
                var oldvalue = _suggestedWordsNumber;
                _suggestedWordsNumber = value;
                OnPropertyChanged(oldvalue, nameof(SuggestedWordsNumber));
            }
        }
    }

    public PredictionConf()
    {

    }
}
