using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;

namespace Matrix.Shared.ViewModels
{
    /// <summary>
    /// Plain data holder with no change notification, so bound views do not refresh when a property
    /// is set after binding.
    /// </summary>
    public class UserAlias : ILetterTable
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

        public string ImagePath5 { get; set; }

        /// <summary>
        /// Input Image Synonimous Path
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Holds several image paths as one array, unlike the single-path ImagePath properties
        /// above.
        /// </summary>
        public string[] ArasacImagePath { get; set; }
    }
}
