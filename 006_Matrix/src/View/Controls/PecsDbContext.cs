/*
 * Entity Framework Core context over a Sqlite file, holding word tables split by first character:
 * one most-used table, one table per letter (some accented letters included) and one per digit.
 * The constructor stores the file path, starts an empty result list and loads the current user's
 * settings. It gets them by resolving ICurrentStateService from App.Container and deserializing
 * the user's JSON settings string. EF calls OnConfiguring to point the context at the file.
 * CheckWord turns a word's first character into a key shaped like the table names: an uppercase
 * letter, or a digit with an underscore in front.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models.PredictionDbTables;
using Matrix.Shared.ViewModels;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Matrix.View.Controls
{
    public class PecsDbContext : DbContext
    {
        #region Definition of tables

        // Definition of the most used words
        public DbSet<__MostUsed> MostUsedWords { get; set; }

        // Definition of the letters from A until Z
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

        // Definition of 0 - 9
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

        #endregion

        /// <summary>
        /// The container must be built, and a current user set with settings JSON, before a context
        /// is created.
        /// </summary>
        public PecsDbContext(string dbPath)
        {
            PecsDbFullPath = dbPath;

            // The property is always null at this point, so every context starts with a new, empty
            // list.
            this.SearchResultList = this.SearchResultList ?? new List<SymbolItem>();

            UserSettings =
                    JsonConvert.DeserializeObject<UserSettings>(App.Container
                                                              .Resolve<ICurrentStateService>()
                                                              .CurrentUser
                                                              .UserSettings);
        }

        // Configures EF to use the Sqlite database file at the given path
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The connection string is just the stored path, for example
            // DataSource=/data/words.db.
            optionsBuilder.UseSqlite($"DataSource={PecsDbFullPath}");
        }

        private string PecsDbFullPath { get; set; }

        private List<SymbolItem> SearchResultList { get; set; }

        public UserSettings UserSettings { get; }

        /// <summary>
        /// Splits on each single space, so two spaces in a row give an empty piece.
        /// </summary>
        private readonly Regex splitter = new Regex(" ");

        /// <summary>
        /// The key says whether the first character is a letter or digit, and the value holds the
        /// table key. The dictionary has at most one entry.
        /// </summary>
        private Dictionary<bool, string> CheckWord(string word)
        {
            bool isValid = false;
            Dictionary<bool, string> returnWord = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(word))
                {
                    // Only the first character is tested. A leading space therefore makes the word
                    // not valid.
                    string checkWord = word.ElementAt(0).ToString();
                    returnWord = new Dictionary<bool, string>();
                    // Covers ASCII letters and accented letters such as é. For example, "école"
                    // gives {true: "É"}.
                    Regex isLetter = new Regex(@"^[a-zA-ZàâäôöéèëêïîçùûüÿæœÀÂÄÔÖÉÈËÊÏÎŸÇÙÛÜÆŒ]+$");
                    Regex isNumber = new Regex(@"^[0-9]+$");
                    Match checkIsLetter = isLetter.Match(checkWord);
                    Match checkIsNumber = isNumber.Match(checkWord);

                    returnWord.Clear();

                    // Neither class matched, for example "#tag". It gets {false: "notValid"}. The
                    // branches below can't also match, so the bool key is never added twice.
                    if (!checkIsLetter.Success && !checkIsNumber.Success)
                    {
                        returnWord.Add(isValid, "notValid");
                    }

                    if (checkIsLetter.Success)
                    {
                        isValid = checkIsLetter.Success;
                        returnWord.Add(isValid, checkWord.ToUpper());
                    }
                    else if (checkIsNumber.Success)
                    {
                        isValid = checkIsNumber.Success;
                        // A digit gets an underscore in front. For example, "42" gives {true:
                        // "_4"}, in the style of _4Table.
                        returnWord.Add(isValid, $"_{checkWord}");
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // Null for null or blank input. If an exception was swallowed, whatever had already
            // been built is returned.
            return returnWord;
        }
    }
}
