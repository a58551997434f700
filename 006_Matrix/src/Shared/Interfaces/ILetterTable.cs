/*
 * Declares a word record with a usage counter, a string timestamp, five image paths and an alias,
 * all readable and writable.
 */
using Matrix.Shared.Models;

namespace Matrix.Shared.Interfaces
{
    public interface ILetterTable 
    {
        string Word { get; set; }
        int UseStats { get; set; }
        string TimeStamp { get; set; }
        string ImagePath { get; set; }
        string ImagePath2 { get; set; }
        string ImagePath3 { get; set; }
        string ImagePath4 { get; set; }
        string ImagePath5 { get; set; }
        string Alias { get; set; }
    }
}
