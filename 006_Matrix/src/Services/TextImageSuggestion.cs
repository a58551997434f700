/*
 * TextImageSuggestion is a bindable pair of a word and an image path. Both setters store through
 * the base class's SetProperty instead of writing the backing field directly.
 */
using Matrix.Shared.ViewModels;

namespace Matrix.Services
{
    public class TextImageSuggestion : BaseViewModel
    {
        private string word;
        public string Word
        { 
            set
            {
                SetProperty<string>(ref word, value);
            }
            get
            {
                return word;
            }
        }

        private string imagePath;

        public string ImagePath
        {
            set
            {
                SetProperty<string>(ref imagePath, value);
            }
            get
            {
                return imagePath;
            }
        }
    }
}
