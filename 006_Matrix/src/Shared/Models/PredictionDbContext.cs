/*
 * An Entity Framework Core context over a SQLite word-prediction database, with one word table per
 * first character (Latin letters, a few accented letters, digits and Cyrillic letters), plus a
 * most-used table and an alias table. CheckWord classifies a word's first character into a table
 * prefix, and GetTableFromWord and insertOrUpdateWordStats turn that prefix into a DbSet by
 * looking up the property named prefix + "Words" through reflection. RetrieveWordsFromDbAsync
 * returns prefix completions ranked by UseStats, and GetOrderedWordsBasedOnDBStats sorts a given
 * word list by the stored counts. IncreaseUseStats records a use in both the letter table and
 * MostUsedWords by staging adds or updates on the passed context, which the caller must then save.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility;
using Microsoft.EntityFrameworkCore;
using Matrix.Shared.Models.PredictionDbTables;

namespace Matrix.Shared.Models
{
    public class PredictionDbContext : DbContext
    {
        #region TableObjects

        public readonly bool _tablesLoaded;
        /// <summary>
        /// Counts every recorded word whatever its first character; IncreaseUseStats reaches it by
        /// passing this property's name.
        /// </summary>
        public DbSet<__MostUsed> MostUsedWords { get; set; }
        public DbSet<___Aliases> Aliases { get; set; }
        /// <summary>
        /// Each per-character set must keep the name prefix + "Words", because tables are found by
        /// building that string and calling GetProperty; renaming a property makes its words
        /// unreachable.
        /// </summary>
        public DbSet<ATable> AWords { get; set; }
        public DbSet<ÄTable> ÄWords { get; set; }
        public DbSet<ÂTable> ÂWords { get; set; }
        public DbSet<BTable> BWords { get; set; }
        public DbSet<CTable> CWords { get; set; }
        public DbSet<DTable> DWords { get; set; }
        public DbSet<ETable> EWords { get; set; }
        public DbSet<FTable> FWords { get; set; }
        public DbSet<GTable> GWords { get; set; }
        public DbSet<HTable> HWords { get; set; }
        public DbSet<ITable> IWords { get; set; }
        public DbSet<JTable> JWords { get; set; }
        public DbSet<KTable> KWords { get; set; }
        public DbSet<LTable> LWords { get; set; }
        public DbSet<MTable> MWords { get; set; }
        public DbSet<NTable> NWords { get; set; }
        public DbSet<OTable> OWords { get; set; }
        public DbSet<ÖTable> ÖWords { get; set; }
        /// <summary>
        /// GetTableFromWord and insertOrUpdateWordStats upper-case the first character before
        /// building the name, so a word starting with "ö" resolves to ÖWords rather than this set.
        /// </summary>
        public DbSet<öTable> öWords { get; set; }
        public DbSet<PTable> PWords { get; set; }
        public DbSet<QTable> QWords { get; set; }
        public DbSet<RTable> RWords { get; set; }
        public DbSet<STable> SWords { get; set; }
        public DbSet<TTable> TWords { get; set; }
        public DbSet<UTable> UWords { get; set; }
        public DbSet<VTable> VWords { get; set; }
        public DbSet<WTable> WWords { get; set; }
        public DbSet<XTable> XWords { get; set; }
        public DbSet<YTable> YWords { get; set; }
        public DbSet<ZTable> ZWords { get; set; }
        /// <summary>
        /// C# identifiers cannot start with a digit, so digit tables carry a leading underscore;
        /// CheckWord returns "_7" for "7up", which becomes "_7Words".
        /// </summary>
        public DbSet<_0Table> _0Words { get; set; }
        public DbSet<_1Table> _1Words { get; set; }
        public DbSet<_2Table> _2Words { get; set; }
        public DbSet<_3Table> _3Words { get; set; }
        public DbSet<_4Table> _4Words { get; set; }
        public DbSet<_5Table> _5Words { get; set; }
        public DbSet<_6Table> _6Words { get; set; }
        public DbSet<_7Table> _7Words { get; set; }
        public DbSet<_8Table> _8Words { get; set; }
        public DbSet<_9Table> _9Words { get; set; }
        /// <summary>
        /// These names start with Cyrillic capitals, which are different characters from the Latin
        /// ones above, so "Апрель" resolves to the Cyrillic АWords and "April" to the Latin AWords.
        /// </summary>
        public DbSet<АTable> АWords { get; set; }
        public DbSet<БTable> БWords { get; set; }
        public DbSet<ВTable> ВWords { get; set; }
        public DbSet<ГTable> ГWords { get; set; }
        public DbSet<ДTable> ДWords { get; set; }
        public DbSet<ЕTable> ЕWords { get; set; }
        public DbSet<ЁTable> ЁWords { get; set; }
        public DbSet<ЖTable> ЖWords { get; set; }
        public DbSet<ЗTable> ЗWords { get; set; }
        public DbSet<ИTable> ИWords { get; set; }
        public DbSet<ЙTable> ЙWords { get; set; }
        public DbSet<КTable> КWords { get; set; }
        public DbSet<ЛTable> ЛWords { get; set; }
        public DbSet<МTable> МWords { get; set; }
        public DbSet<НTable> НWords { get; set; }
        public DbSet<ОTable> ОWords { get; set; }
        public DbSet<ПTable> ПWords { get; set; }
        public DbSet<РTable> РWords { get; set; }
        public DbSet<СTable> СWords { get; set; }
        public DbSet<ТTable> ТWords { get; set; }
        public DbSet<УTable> УWords { get; set; }
        public DbSet<ФTable> ФWords { get; set; }
        public DbSet<ХTable> ХWords { get; set; }
        public DbSet<ЦTable> ЦWords { get; set; }
        public DbSet<ЧTable> ЧWords { get; set; }
        public DbSet<ШTable> ШWords { get; set; }
        public DbSet<ЩTable> ЩWords { get; set; }
        public DbSet<ЪTable> ЪWords { get; set; }
        public DbSet<ЫTable> ЫWords { get; set; }
        public DbSet<ЬTable> ЬWords { get; set; }
        public DbSet<ЭTable> ЭWords { get; set; }
        public DbSet<ЮTable> ЮWords { get; set; }
        public DbSet<ЯTable> ЯWords { get; set; }

        public string? PredictionDbFullPath { get; set; }

        #endregion

        private readonly Regex splitter = new(" ");

        /// <summary>
        /// Created once and cleared at the start of every RetrieveWordsFromDbAsync call, so each
        /// call returns this same instance, and anyone holding an earlier result sees its contents
        /// replaced.
        /// </summary>
        private ObservableCollection<LetterTableInfo> SearchResultCollection { get; set; }

        private IOrderedEnumerable<KeyValuePair<string, int>> MostUsed { get; set; }

        public List<ILetterTable> TablesList { get; set; }

        public PredictionDbContext(string predictionDbFullPath)
        {
            // OnConfiguring reads this path when the context first needs a connection, so it has
            // to be set here, before any query runs.
            PredictionDbFullPath = predictionDbFullPath;
            SearchResultCollection ??= new();
        }


        protected override async void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Pooling=false turns off the SQLite provider's connection pooling, so the database
            // file is not held open by a pooled connection after the context closes it.
            optionsBuilder.UseSqlite($"DataSource={PredictionDbFullPath}; Pooling=false");
        }

        /// <summary>
        /// Check if the enterend word has usable format
        /// </summary>
        /// <param name="word">the string</param>
        /// <returns>null for an empty word, otherwise a single entry: true with the table prefix of the first char if the word is usable, false with "notValid" if it is not</returns>
        Dictionary<bool, string>? CheckWord(string? word)
        {
            bool success = false;
            Dictionary<bool, string>
                returnDict = new();
            try
            {
                if (string.IsNullOrWhiteSpace(word))
                {
                    return null;
                }

                // Only the first character decides validity and table; the rest of the word is
                // never checked, so "a#!" is accepted as an A word.
                string firstChar = new string(word.ElementAt(0), 1);
                returnDict = new();

                // some regex
                Regex regexLetters =
                    new(
                        "^[a-zA-ZàâäôöéèëêïîçùûüÿæœÀÂÄÔÖÉÈËÊÏÎŸÇÙÛÜÆŒЀ-ӿ]+$");
                Regex regexNumbers = new("^[0-9]+$");

                Match matchLetters = regexLetters.Match(firstChar);
                Match matchNumber = regexNumbers.Match(firstChar);

                // A first character that matches neither pattern, such as "#" in "#tag", yields
                // the single entry (false, "notValid").
                if (!matchLetters.Success && !matchNumber.Success)
                {
                    returnDict.Add(success, "notValid");
                }

                // if it is a character
                if (matchLetters.Success)
                {
                    success = matchLetters.Success;
                    // Letters become their upper-case form as the prefix, e.g. "ёлка" gives "Ё".
                    // Accented letters without a matching property, such as "é", still succeed
                    // here, but the later property lookup fails for them.
                    returnDict.Add(success, firstChar.ToUpper());
                }
                else if (matchNumber.Success)
                {
                    success = matchNumber.Success;
                    // The dictionary always ends up with one entry, so callers read either
                    // Keys.First() or the value under key true.
                    returnDict.Add(success, "_" + firstChar);
                }
            }
            catch (Exception e)
            {
            }

            // If an exception occurs, whatever was added so far is returned, which may be an empty
            // dictionary.
            return returnDict;
        }

        public List<string>? GetOrderedWordsBasedOnDBStats(List<string>? wordsToFind,
            IQueryable<ILetterTable>? letterTables = null)
        {
            // Null or empty input is handed back unchanged instead of returning a new empty list.
            if (wordsToFind is null || !wordsToFind.Any())
            {
                return wordsToFind;
            }

            List<string>
                returnList = new();
            List<ILetterTable>
                orderedWordsBasedOnDBStatsList = new();

            foreach (string inputString in wordsToFind)
            {
                IQueryable<ILetterTable> tableDb;

                if (letterTables is null)
                {
                    var result = GetTableFromWord(inputString);

                    if (result is null)
                    {
                        continue;
                    }

                    tableDb = result;
                }
                else
                {
                    // When the caller supplies the table, the word is only checked for a valid
                    // first character and then searched in that table, whatever letter it starts
                    // with.
                    var resultCheck = CheckWord(inputString);
                    if (resultCheck is null || !resultCheck.ContainsKey(true))
                    {
                        // wrong word
                        continue;
                    }

                    tableDb = letterTables;
                }

                // Matching ignores case, and only the first hit is kept; words with no row are
                // silently dropped from the result.
                var entry = tableDb.FirstOrDefault(c => c.Word.ToLower() == inputString.ToLower());
                if (entry is not null)
                {
                    orderedWordsBasedOnDBStatsList.Add(entry);
                }
            }

            // Example: input ["Cat", "car"] with stored rows "cat" (UseStats 2) and "car"
            // (UseStats 5) gives ["car", "cat"]. The output uses the stored spelling, and a word
            // repeated in the input appears once per repetition.
            orderedWordsBasedOnDBStatsList = orderedWordsBasedOnDBStatsList.OrderByDescending(x => x.UseStats).ToList();

            returnList.AddRange(orderedWordsBasedOnDBStatsList.Select(item => item.Word));

            return returnList;
        }

        public IQueryable<ILetterTable>? GetTableFromWord(string word)
        {
            var checkedFirstCharDic = CheckWord(word);
            if (checkedFirstCharDic is not null && checkedFirstCharDic.TryGetValue(true, out string checkedFirstChar))
            {
                // Example: "apple" gives prefix "A" and property "AWords", and "9lives" gives
                // "_9Words".
                string dbSetName = checkedFirstChar.ToUpper() + "Words";

                PropertyInfo decidedDbSet = GetType().GetProperty(dbSetName)!;

                // A prefix with no matching property, such as "ÉWords", gives a null PropertyInfo,
                // so the method returns null instead of throwing.
                var value = decidedDbSet?.GetValue(this);

                return value as IQueryable<ILetterTable>;
            }

            return null;
        }

        public (bool ispresent, string result) IsWordPresentInDB(string word,
            IQueryable<ILetterTable> letterTable)
        {
            // check if the word is in the table, ignoring the case
            if (!letterTable.Any(w => w.Word.ToLower().Equals(word.ToLower())))
            {
                // return the word wrapped in quotes
                string result = "\"" + word + "\"";

                return (false, result);
            }

            return (true, word);
        }

        public async Task<ObservableCollection<LetterTableInfo>> RetrieveWordsFromDbAsync(string? inputString,
            IQueryable<ILetterTable> letterTable, int takeN, CancellationToken cancellationToken, int useStatMinValue = 0)
        {
            SearchResultCollection.Clear();

            if (string.IsNullOrWhiteSpace(inputString))
            {
                return SearchResultCollection;
            }

            // Key false means the first character is not a letter or digit, and the cleared
            // collection is returned without querying.
            var firstChar = CheckWord(inputString).Keys.First();

            if (!firstChar)
            {
                return SearchResultCollection;
            }

            // The filter excludes only a row that equals the input with exactly the same case, so
            // typing "app" still offers "App" and "apple". The rows are then ordered by UseStats
            // descending and cut to takeN, with the filtering done in the database query.
            List<ILetterTable> fiteredDBSet = await letterTable
                .Where(c => c.UseStats >= useStatMinValue && !c.Word.Equals(inputString) &&
                            c.Word.ToLower().StartsWith(inputString.ToLower())).OrderByDescending(c => c.UseStats)
                .Take(takeN).ToListAsync(cancellationToken: cancellationToken);

            if (fiteredDBSet.Count == 0)
            {
                return SearchResultCollection;
            }

            foreach (var c in fiteredDBSet)
            {
                // Rows are copied into LetterTableInfo objects so that the returned collection
                // holds no tracked entities.
                SearchResultCollection.Add(new LetterTableInfo()
                {
                    Word = c.Word,
                    UseStats = c.UseStats,
                    TimeStamp = c.TimeStamp,
                    ImagePath = c.ImagePath,
                    ImagePath2 = c.ImagePath2,
                    ImagePath3 = c.ImagePath3,
                    ImagePath4 = c.ImagePath4,
                    ImagePath5 = c.ImagePath5,
                    Alias = c.Alias
                });
            }

            return SearchResultCollection;
        }


        public async Task IncreaseUseStats(string? word, DbContext db)
        {
            if (string.IsNullOrEmpty(word))
            {
                return;
            }

            // The word is stored and looked up as given, so a word like "don't" is kept as
            // "don't".
            word = word ?? string.Empty;
            // The timestamp is a culture-dependent DateTime.Now string and is only written on
            // newly created rows; updates leave the old TimeStamp in place.
            string now = DateTime.Now.ToString();

            try
            {
                // set the stats also on the combo table
                insertOrUpdateWordStats(word, now, db);
                // set the stats also on the mostUsed table
                insertOrUpdateWordStats(word, now, db, nameof(MostUsedWords));
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// insert or update the col Word depending if it already exists
        /// </summary>
        /// <param name="word"></param>
        /// <param name="dateTimeString"></param>
        /// <param name="db"></param>
        /// <param name="dbSetName"></param>
        void insertOrUpdateWordStats(string word, string dateTimeString, DbContext db, string? dbSetName = null)
        {
            if (dbSetName is null)
            {
                // if no table name is given, use the table of the first char of the word
                char firstChar = word.ToUpper()[0];
                // The first character is upper-cased with the current culture, so "zebra" maps to
                // "ZWords" and "3d" to "_3Words".
                dbSetName = char.IsDigit(firstChar) ? $"_{firstChar}Words" : $"{firstChar}Words";
            }

            // gets the DbSet from the given db context
            PropertyInfo? decidedDbSet = db.GetType().GetProperty(dbSetName);

            // An unknown set name, for example a first character without its own table, makes the
            // call do nothing, so that word's use is not recorded.
            if (decidedDbSet is null)
            {
                return;
            }

            // The lookup enumerates the set through IEnumerable, so the comparison runs in memory
            // and is case-sensitive: "Apple" and "apple" become separate rows.
            ILetterTable? resultEntry = ((IEnumerable<ILetterTable>)decidedDbSet.GetValue(db)!)
                .FirstOrDefault(x => x.Word == word);

            // A new row is created from the DbSet's generic entity type, so one code path serves
            // every letter table and MostUsedWords.
            if (resultEntry is null)
            {
                // create an instance of the entity type of the DbSet
                ILetterTable newTable = (ILetterTable)Activator.CreateInstance(
                    decidedDbSet.GetValue(db)!.GetType().GetGenericArguments()[0])!;
                newTable.UseStats = 1;
                newTable.Word = word;
                newTable.TimeStamp = dateTimeString;
                db.Add(newTable);
            }
            else
            {
                // Add and Update only stage changes on the tracked context; nothing reaches the
                // database until the caller saves that context.
                resultEntry.UseStats++;
                db.Update(resultEntry);
            }
        }
    }
}
