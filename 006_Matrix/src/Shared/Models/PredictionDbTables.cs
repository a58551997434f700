/*
 * Describes the rows of the word-prediction store as one abstract row shape plus many empty
 * subclasses that share its columns. The subclasses add nothing, so any change to LetterTable's
 * properties changes every one of them at once.
 */
using System.ComponentModel.DataAnnotations;
using Matrix.Shared.Interfaces;

namespace Matrix.Shared.Models.PredictionDbTables
{
    /// <summary>
    /// A row of a word-prediction table; each table holds the words that start with one character.
    /// </summary>
    public abstract class LetterTable : ILetterTable
    {
        /// <summary>
        /// [Key] makes Word the primary key, so two rows of the same type with the same Word are
        /// the same entity.
        /// </summary>
        [Key]
        public string Word { get; set; }
        public int UseStats { get; set; }
        /// <summary>
        /// TimeStamp is kept as a string, not a DateTime, so its format is whatever the writer
        /// stores.
        /// </summary>
        public string TimeStamp { get; set; }
        /// <summary>
        /// ImagePath through ImagePath5 hold up to five separate image paths for a word, each a
        /// plain string that may be null.
        /// </summary>
        public string ImagePath { get; set; }
        public string ImagePath2 { get; set; }
        public string ImagePath3 { get; set; }
        public string ImagePath4 { get; set; }
        public string ImagePath5 { get; set; }
        public string Alias { get; set; }
    }

    /// <summary>
    /// __MostUsed and ___Aliases have exactly the same columns as the character types that follow.
    /// </summary>
    public class __MostUsed : LetterTable { }
    public class ___Aliases : LetterTable { }
    public class ATable : LetterTable { }
    public class ÄTable : LetterTable { }
    public class ÂTable : LetterTable { }
    public class BTable : LetterTable { }
    public class CTable : LetterTable { }
    public class DTable : LetterTable { }
    public class ETable : LetterTable { }
    public class FTable : LetterTable { }
    public class GTable : LetterTable { }
    public class HTable : LetterTable { }
    public class ITable : LetterTable { }
    public class JTable : LetterTable { }
    public class KTable : LetterTable { }
    public class LTable : LetterTable { }
    public class MTable : LetterTable { }
    public class NTable : LetterTable { }
    public class OTable : LetterTable { }
    /// <summary>
    /// ÖTable and öTable differ only in letter case, and C# identifiers are case-sensitive, so they
    /// are two distinct types.
    /// </summary>
    public class ÖTable : LetterTable { }
    public class öTable : LetterTable { }
    public class PTable : LetterTable { }
    public class QTable : LetterTable { }
    public class RTable : LetterTable { }
    public class STable : LetterTable { }
    public class TTable : LetterTable { }
    public class UTable : LetterTable { }
    public class VTable : LetterTable { }
    public class WTable : LetterTable { }
    public class XTable : LetterTable { }
    public class YTable : LetterTable { }
    public class ZTable : LetterTable { }
    /// <summary>
    /// C# identifiers cannot start with a digit, hence the underscore before each digit's type
    /// name.
    /// </summary>
    public class _0Table : LetterTable { }
    public class _1Table : LetterTable { }
    public class _2Table : LetterTable { }
    public class _3Table : LetterTable { }
    public class _4Table : LetterTable { }
    public class _5Table : LetterTable { }
    public class _6Table : LetterTable { }
    public class _7Table : LetterTable { }
    public class _8Table : LetterTable { }
    public class _9Table : LetterTable { }
    /// <summary>
    /// From here the names start with Cyrillic letters. АTable, ВTable, ЕTable, КTable, МTable,
    /// НTable, ОTable, РTable, СTable, ТTable and ХTable look like Latin-named types above but are
    /// different identifiers. A reference typed with Latin letters therefore reaches the Latin
    /// type.
    /// </summary>
    public class АTable : LetterTable { }
    public class БTable : LetterTable { }
    public class ВTable : LetterTable { }
    public class ГTable : LetterTable { }
    public class ДTable : LetterTable { }
    public class ЕTable : LetterTable { }
    public class ЁTable : LetterTable { }
    public class ЖTable : LetterTable { }
    public class ЗTable : LetterTable { }
    public class ИTable : LetterTable { }
    public class ЙTable : LetterTable { }
    public class КTable : LetterTable { }
    public class ЛTable : LetterTable { }
    public class МTable : LetterTable { }
    public class НTable : LetterTable { }
    public class ОTable : LetterTable { }
    public class ПTable : LetterTable { }
    public class РTable : LetterTable { }
    public class СTable : LetterTable { }
    public class ТTable : LetterTable { }
    public class УTable : LetterTable { }
    public class ФTable : LetterTable { }
    public class ХTable : LetterTable { }
    public class ЦTable : LetterTable { }
    public class ЧTable : LetterTable { }
    public class ШTable : LetterTable { }
    public class ЩTable : LetterTable { }
    public class ЪTable : LetterTable { }
    public class ЫTable : LetterTable { }
    public class ЬTable : LetterTable { }
    public class ЭTable : LetterTable { }
    public class ЮTable : LetterTable { }
    public class ЯTable : LetterTable { }
}
