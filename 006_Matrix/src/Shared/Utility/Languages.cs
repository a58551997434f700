/*
 * A plain data row for a selectable language: its flag, name, detail text and whether it can be
 * chosen.
 */
namespace Matrix.Shared.Utility
{
    public class Languages
    {
        public string LanguageFlag { get; set; }
        public string LanguageName { get; set; }
        public string LanguageDetail { get; set; }
        public bool IsAvailable { get; set; } 
    }
}
