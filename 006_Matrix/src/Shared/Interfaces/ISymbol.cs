/*
 * Declares a symbol record with the same members as ILetterTable plus a word language: word,
 * alias, usage count, string timestamp and five image paths.
 */
using Matrix.Shared.Enums;

namespace Matrix.Shared.Interfaces;

public interface ISymbol
{
    string Alias { get; set; }
    string ImagePath { get; set; }
    string ImagePath2 { get; set; }
    string ImagePath3 { get; set; }
    string ImagePath4 { get; set; }
    string ImagePath5 { get; set; }
    string TimeStamp { get; set; }
    int UseStats { get; set; }
    string Word { get; set; }
    Language WordLanguage { get; set; }
}
