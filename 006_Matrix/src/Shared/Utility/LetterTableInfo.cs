/*
 * A data row implementing ILetterTable: a word with a use counter, a timestamp kept as text, an
 * alias, and up to five image paths.
 */
namespace Matrix.Shared.Utility
{
    using Matrix.Shared.Interfaces;

    public class LetterTableInfo : ILetterTable
    {
        public string Word { get; set; }
        public int UseStats { get; set; }
        public string TimeStamp { get; set; }
        public string ImagePath { get; set; }
        public string ImagePath2 { get; set; }
        public string ImagePath3 { get; set; }
        public string ImagePath4 { get; set; }
        public string ImagePath5 { get; set; }

        public string Alias { get; set; }
    }
}
