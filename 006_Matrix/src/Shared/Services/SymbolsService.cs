/*
 * Serves symbol images from a per-user SQLite database. It searches them by name under the current
 * brand, language and tag filters, and lets the user attach or detach their own name-to-image
 * links. The constructor calls Init, which copies a template database into the user's profile
 * folder if needed, opens the shared connection, subscribes to settings changes and seeds the
 * language and brand filters. Every public query first calls CheckDatabaseValidity, so a closed
 * connection is reopened on demand. Searches bind one parameter per brand, language and tag to the
 * placeholders the query builders emit, and write methods strip the brand folder prefix that
 * searches add to paths.
 */
#nullable enable
#nullable disable

using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.ViewModels;
using Matrix.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Matrix.Services;

namespace Matrix.Shared.Services
{
    /// <summary>
    /// SymbolsService using parameterized LIKE queries (instead of string concatenation)
    /// </summary>
    internal class SymbolsService : ISymbolsService, IDisposable
    {
        /// <summary>
        /// File name shared by the template database under the app's Profiles folder and the copy
        /// kept in each user's profile folder.
        /// </summary>
        private static readonly string DBName = "symbolsDB.db";

        /// <summary>
        /// Sub-folder names that PrependFolderPrefix puts in front of stored image paths for the
        /// ARASAAC, SymbolStix and Metacom brands, and that RemoveFolderPrefixAndNormalize strips
        /// again before paths are written or looked up.
        /// </summary>
        private static readonly string araasacFolder = "ARASAAC_IT";
        private static readonly string symbolstixFolder = "SS";
        private static readonly string metacomFolder = "MCOM";

        /// <summary>
        /// Maps the language codes stored in names.language to display names. The comparer ignores
        /// case, so "EN" and "en" find the same entry, and lower-case keys such as "en-GB" and "ru"
        /// sit beside upper-case ones. Codes not listed pass through DbLanguageToStringLanguage
        /// unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> LanguageMap = new(StringComparer.OrdinalIgnoreCase)
{
    { "DA", "Dansk" },                     // Danish
    { "DE", "Deutsch" },                   // German
    { "ES", "Español" },                   // Spanish (Spain)
    { "ES-MX", "Español (México)" },       // Spanish (Mexico)
    { "FI", "Suomi" },                     // Finnish
    { "FR", "Français" },                  // French (France)
    { "FR-CA", "Français (Canada)" },      // French (Canada)
    { "JA", "日本語" },                    // Japanese
    { "NL", "Nederlands" },                // Dutch
    { "NO", "Norsk" },                     // Norwegian
    { "PT-BR", "Português (Brasil)" },     // Portuguese (Brazil)
    { "SV", "Svenska" },                   // Swedish
    { "ZH", "中文" },                      // Chinese
    { "AR", "العربية" },                   // Arabic
    { "en-GB", "English (UK)" },           // English (UK)
    { "en-US", "English (US)" },           // English (US)
    { "ru", "Русский" },
    { "IT", "Italiano" },
    { "EN", "English" }
};

        // Just in case you need to go from "Русский" -> "ru"
        private static readonly Dictionary<string, string> DisplayToDbMap =
            LanguageMap.ToDictionary(kvp => kvp.Value, kvp => kvp.Key, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Path to your SQLite .db file.
        /// </summary>
        private string DBPath;

        /// <summary>
        /// Filters used by searches when a call passes no override; each list is built into the SQL
        /// as an IN clause, and an empty list drops that clause.
        /// </summary>
        private List<string> Brands { get; set; } = new();
        /// <summary>
        /// Holds database codes such as "IT" or "en-US", not display names; the first entry also
        /// sets the language of names inserted by GetOrAddNameId and picks the tag column used by
        /// the query builders.
        /// </summary>
        private List<string> Languages { get; set; } = new();
        /// <summary>
        /// Tag names matched against the first language's tag column; an empty list removes the tag
        /// join entirely.
        /// </summary>
        private List<string> Tags { get; set; } = new();
        /// <summary>
        /// Result of the CheckDatabaseValidity call made by Init, which Init returns to its caller.
        /// </summary>
        private bool dbValid = false;
        /// <summary>
        /// Single connection shared by all queries and transactions; EnsureDbConnection creates a
        /// new one whenever this is null or not open.
        /// </summary>
        private SQLiteConnection? connection = null;

        /// <summary>
        /// For cancellation of in-flight searches.
        /// </summary>
        private CancellationTokenSource searchCancellationTokenSource = null!;
        /// <summary>
        /// Source of the current user and settings; it must already hold a user when the
        /// constructor runs, because Init builds the database path from the user's ID.
        /// </summary>
        private readonly ICurrentStateService currentStateService = null!;

        /// <summary>
        /// Resolves the state service from the app's Autofac container before Init, since Init
        /// reads the current user and settings through it.
        /// </summary>
        public SymbolsService()
        {
            currentStateService = App.Container.Resolve<ICurrentStateService>();
            Init();
        }

        /// <summary>
        /// Prepares the service for the current user and may be called again. Returns whether a
        /// database copy was found or made and then opened.
        /// </summary>
        public bool Init()
        {
            // Dispose runs first so the previous settings subscription, connection and token
            // source are released before new ones are made; a repeat call therefore does not
            // subscribe the handler twice.
            Dispose();

            // A fresh source is needed because Dispose has just released the old one; each search
            // later cancels and replaces it.
            searchCancellationTokenSource = new CancellationTokenSource();
            // Per-user path of the form LocalApplicationData/Profiles/<user ID>/symbolsDB.db; the
            // folder is not created here, so File.Copy needs it to exist already.
            DBPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Profiles", currentStateService.CurrentUser.ID, DBName);
            dbValid = CheckDatabaseValidity();

            // Keeps Languages and Brands in step with later settings changes; Dispose removes this
            // handler again.
            currentStateService.CurrentUserSettings.PropertyChanged += OnUserSettingsPropertyChanged;

            // Seeds the language filter with the single database code for the prediction language,
            // e.g. Language.Italiano becomes "IT".
            SetLanguages([LanguageToDatabaseLanguage(currentStateService.CurrentUserSettings.UserPredictionLanguage)]);
            // Seeds the brand filter with the favourite brand plus "User", so images the user
            // added, which are stored with brand "User", also pass the filter.
            SetBrands([currentStateService.CurrentUserSettings.FavoriteSymbolBrand.ToString(), "User"]);

            return dbValid;
        }

        /// <summary>
        /// Makes sure the user copy exists and the connection is open. When neither the copy nor
        /// the template exists, the &amp;&amp; stops before EnsureDbConnection and false is
        /// returned.
        /// </summary>
        public bool CheckDatabaseValidity()
        {
            return CopyTemplateDBToUserFolder() && EnsureDbConnection();
        }

        /// <summary>
        /// Returns true as soon as the user's copy exists, without comparing it to the template, so
        /// an existing copy is never overwritten. Otherwise copies the template from the app
        /// folder's Profiles directory, and returns false when neither file exists.
        /// </summary>
        private bool CopyTemplateDBToUserFolder()
        {
            var symbolsDbSource = Path.Combine(AppViewModel.Folder, "Profiles", DBName);
            if (File.Exists(DBPath)) return true;
            else if (File.Exists(symbolsDbSource))
            {
                File.Copy(symbolsDbSource, DBPath);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reacts only to the two settings that feed the filters; any other property name is
        /// ignored.
        /// </summary>
        private void OnUserSettingsPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(currentStateService.CurrentUserSettings.UserPredictionLanguage))
            {
                Language language = currentStateService.CurrentUserSettings.UserPredictionLanguage;
                // Replaces the whole language list with one code, discarding any list set earlier
                // through SetLanguages.
                SetLanguages([LanguageToDatabaseLanguage(language)]);
            }

            if (e.PropertyName == nameof(currentStateService.CurrentUserSettings.FavoriteSymbolBrand))
            {
                string symbolBrand = currentStateService.CurrentUserSettings.FavoriteSymbolBrand;
                // SetBrands appends "User" to this one-item list, so the filter becomes the new
                // favourite plus user images.
                SetBrands([symbolBrand.ToString()]);
            }
        }

        /// <summary>
        /// Lists every name-image link the user created, across all brands and languages, ordered
        /// by name ignoring case. The current filters are not applied and rows are not
        /// deduplicated.
        /// </summary>
        public async Task<List<TextImageSuggestion>> SearchUserCreatedNames()
        {
            if (!CheckDatabaseValidity()) return new List<TextImageSuggestion>();

            var suggestions = new List<TextImageSuggestion>();
            string query = @"
                SELECT n.text AS name, i.image_path AS imagePath, i.brand AS brand
                FROM word_image wi
                JOIN names n ON wi.name_id = n.id
                JOIN images i ON wi.image_id = i.id
                WHERE wi.AddedByUser = 1
                ORDER BY n.text COLLATE NOCASE ASC;
            ";
            using (var command = new SQLiteCommand(query, connection))
            using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    // The raw brand chooses the folder prefix; user-added images carry brand
                    // "User", which gets none.
                    string rawBrand = reader["brand"].ToString()!;
                    suggestions.Add(new TextImageSuggestion
                    {
                        Word = reader["name"].ToString()!,
                        ImagePath = PrependFolderPrefix(reader["imagePath"].ToString(), rawBrand)
                    });
                }
            }

            return suggestions;
        }

        /// <summary>
        /// Finds images whose names match nameSearch: first names starting with it, then, only if
        /// that finds nothing and useInnerTextSearchFallback is set, names containing it anywhere.
        /// Override lists replace the stored filters for this call only, and override languages may
        /// be display names. Results are distinct (path, name) pairs, at most maxResults.
        /// </summary>
        public async Task<List<(string ImagePath, string Description)>> SearchImagesAsync(
            string nameSearch,
            int maxResults = 10,
            List<string>? overrideBrands = null,
            List<string>? overrideLanguages = null,
            List<string>? overrideTags = null,
            bool includeUserSymbols = true,
            bool useInnerTextSearchFallback = true,
            CancellationToken externalToken = default)
        {
            if (!CheckDatabaseValidity()) return new List<(string, string)>();

            // Cancels any earlier search still using this source, then links a new source to the
            // caller's token so either this service or the caller can stop the new search.
            searchCancellationTokenSource.Cancel();
            searchCancellationTokenSource.Dispose();
            searchCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(externalToken);
            var token = searchCancellationTokenSource.Token;

            var usedBrands = overrideBrands ?? Brands;
            // Override languages are converted to database codes, e.g. ["Italiano"] becomes
            // ["IT"]; strings not found pass through as given.
            var usedLanguages = overrideLanguages == null ? Languages : overrideLanguages.Select(GetDbLanguageFromString).ToList();
            var usedTags = overrideTags ?? Tags;


            // Binds one parameter per list entry with the same indices the query builders use, so
            // @brand0..@brandN follow usedBrands order; @tagCount is bound only when tags exist,
            // matching the HAVING clause that reads it.
            async Task<List<(string ImagePath, string Description)>> ExecuteSearchAsync(string queryText, string searchPattern)
            {
                var results = new List<(string, string)>();
                var seenPairs = new HashSet<(string, string)>();

                using var cmd = new SQLiteCommand(queryText, connection);
                for (int i = 0; i < usedBrands.Count; i++) cmd.Parameters.AddWithValue($"@brand{i}", usedBrands[i]);
                for (int i = 0; i < usedLanguages.Count; i++) cmd.Parameters.AddWithValue($"@lang{i}", usedLanguages[i]);
                for (int i = 0; i < usedTags.Count; i++) cmd.Parameters.AddWithValue($"@tag{i}", usedTags[i]);
                if (usedTags.Count > 0) cmd.Parameters.AddWithValue("@tagCount", usedTags.Count);
                cmd.Parameters.AddWithValue("@nameSearch", searchPattern);

                // Both executing and reading observe the linked token, so a newer search or the
                // caller can abort this one.
                using var reader = await cmd.ExecuteReaderAsync(token);

                // The SQL LIMIT already caps rows at maxResults, so duplicates leave fewer pairs:
                // rows A, A, B under LIMIT 3 give two results. With maxResults zero or below the
                // loop stops at once and the list is empty.
                while (await reader.ReadAsync(token) && results.Count < maxResults)
                {
                    token.ThrowIfCancellationRequested();

                    string raw = reader["image_path"].ToString()!;
                    string brand = reader["brand"].ToString()!;
                    string desc = reader["name"].ToString()!;
                    // Deduplicates on the prefixed path and the name together, so the same image
                    // reached through several links with one name appears once.
                    var pair = (PrependFolderPrefix(raw, brand), desc);

                    if (seenPairs.Add(pair))
                        results.Add(pair);
                }

                return results;
            }

            // Builds and runs one pass: for nameSearch "cat", prefixMatch true gives the pattern
            // "cat%" and false gives "%cat%". The filtered symbol query becomes a subquery, and
            // unless includeUserSymbols is false it is unioned with every user-added link whose
            // name matches, whatever its brand or language.
            async Task<List<(string ImagePath, string Description)>> RunSearchAsync(bool prefixMatch)
            {
                // No ORDER BY in the inner part – prevents SQLite: "1st ORDER BY term does not match any column"
                var innerQuery = BuildSearchQuery(usedBrands, usedLanguages, usedTags, prefixMatch);
                // Cuts the builder's trailing ORDER BY so the text can sit inside FROM (...) and
                // be followed by the outer ORDER BY and LIMIT.
                var idx = innerQuery.LastIndexOf("ORDER BY", StringComparison.OrdinalIgnoreCase);
                if (idx > 0) innerQuery = innerQuery.Substring(0, idx).Trim();

                // nameSearch is inserted into the pattern as typed, so any % or _ in it acts as a
                // LIKE wildcard.
                string searchPattern = prefixMatch ? $"{nameSearch}%" : $"%{nameSearch}%";

                if (!includeUserSymbols)
                {
                    // Without user rows the filtered query is used on its own, sorted by name and
                    // limited to maxResults.
                    string symbolOnlySql = innerQuery + $" ORDER BY name COLLATE NOCASE ASC LIMIT {maxResults};";
                    return await ExecuteSearchAsync(symbolOnlySql, searchPattern);
                }

                // Priority 0 marks rows from the filtered symbol query; the outer LIKE repeats the
                // test the inner query already made.
                string symbolSql = $@"
                        SELECT b.image_path, b.brand, b.name, 0 AS priority
                        FROM ({innerQuery}) b
                        WHERE b.name LIKE @nameSearch";

                // Priority 1 marks user-added links; these rows skip the brand, language and tag
                // filters.
                string userOnlySql = @"
                        SELECT i.image_path, i.brand, n.text AS name, 1 AS priority
                        FROM images i
                        JOIN word_image wi    ON wi.image_id = i.id
                        JOIN names n          ON wi.name_id = n.id
                        WHERE n.text LIKE @nameSearch
                        AND wi.AddedByUser = 1";

                // Sorts by name ignoring case and, among equal names, puts user rows before symbol
                // rows, then keeps the first maxResults; UNION ALL keeps duplicates, which
                // ExecuteSearchAsync drops after prefixing.
                string queryText = $@"
                        SELECT image_path, brand, name
                        FROM (
                        {symbolSql}
                        UNION ALL
                        {userOnlySql}
                    )
                    ORDER BY name COLLATE NOCASE ASC, priority DESC
                    LIMIT {maxResults};";

                return await ExecuteSearchAsync(queryText, searchPattern);
            }


            // Run prefix-only search
            var finalResults = await RunSearchAsync(prefixMatch: true);

            // Inner-text search, only if needed
            if (finalResults.Count == 0 && useInnerTextSearchFallback)
            {
                // Runs only when the prefix pass found nothing; a prefix pass that returns even
                // one row means no inner-text matches are added.
                finalResults = await RunSearchAsync(prefixMatch: false);
            }

            return finalResults;
        }

        /// <summary>
        /// Finds images whose name equals exactName ignoring case, under the same filter and
        /// override rules as SearchImagesAsync, with user-added links included unless
        /// includeUserSymbols is false. It likewise cancels any search still running on this
        /// service before starting.
        /// </summary>
        public async Task<List<(string ImagePath, string Description)>> SearchImagesByExactNameAsync(
        string exactName,
        int maxResults = 10,
        List<string>? overrideBrands = null,
        List<string>? overrideLanguages = null,
        List<string>? overrideTags = null,
        bool includeUserSymbols = true,
        CancellationToken externalToken = default
            )
        {

            if (!CheckDatabaseValidity()) return [];

            searchCancellationTokenSource.Cancel();
            searchCancellationTokenSource.Dispose();
            searchCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(externalToken);
            var token = searchCancellationTokenSource.Token;

            // Lowered here because both query sides compare LOWER(name) with @exactName, e.g.
            // "Cat" and "CAT" both become "cat".
            exactName = exactName.ToLower();

            var usedBrands = overrideBrands ?? Brands;
            var usedLanguages = overrideLanguages == null ? Languages : [.. overrideLanguages.Select(GetDbLanguageFromString)];
            var usedTags = overrideTags ?? Tags;


            string exactQuery = BuildExactQuery(usedBrands, usedLanguages, usedTags);
            // Trimming any trailing semicolon lets the text be nested as a subquery.
            exactQuery = exactQuery.Trim().TrimEnd(';');

            // Cuts the builder's trailing ORDER BY so only the outer query decides order and
            // limit.
            int idx = exactQuery.LastIndexOf("ORDER BY", StringComparison.OrdinalIgnoreCase);
            if (idx > 0)
            {
                exactQuery = exactQuery.Substring(0, idx).Trim();
            }


            // The outer LOWER test repeats the name filter the inner query already applied;
            // priority 0 marks symbol rows.
            string wrapped = $@"
                SELECT b.image_path,
                     b.brand,
                     b.name,
                     0 AS priority
                FROM ({exactQuery}) AS b
                WHERE LOWER(b.name) = @exactName
                ";


            // User-added links whose lowered name matches, with no brand, language or tag filter;
            // priority 1 lets them sort ahead of symbol rows with the same name.
            string userOnlySql = $@"
                SELECT i.image_path,
                    i.brand,
                    n.text      AS name,
                    1           AS priority
                FROM images i
                JOIN word_image wi    ON wi.image_id = i.id
                JOIN names n          ON wi.name_id = n.id
                WHERE LOWER(n.text) = @exactName
                AND wi.AddedByUser = 1
            ";

            // Both branches bind the same set of parameters; ones the SQL text does not mention
            // are simply unused.
            SQLiteCommand cmd;
            if (!includeUserSymbols)
            {
                // Only the “symbol‐DB” side: ignore user rows entirely.
                var symbolOnlySql = $@"
                    SELECT image_path,
                        brand,
                        name
                    FROM (
                    {wrapped}
                    ) AS t
                    ORDER BY name COLLATE NOCASE ASC
                    LIMIT {maxResults};
                ";

                // The brand, language and tag bindings below must match the placeholders
                // BuildExactQuery emitted, index for index.
                cmd = new SQLiteCommand(symbolOnlySql, connection);

                // Always bind exactName for either query
                cmd.Parameters.AddWithValue("@exactName", exactName);

                // If includeUserSymbols == false, we still bind the same filters for the symbol-side:
                for (int i = 0; i < usedBrands.Count; i++)
                    cmd.Parameters.AddWithValue($"@brand{i}", usedBrands[i]);
                for (int i = 0; i < usedLanguages.Count; i++)
                    cmd.Parameters.AddWithValue($"@lang{i}", usedLanguages[i]);
                for (int i = 0; i < usedTags.Count; i++)
                    cmd.Parameters.AddWithValue($"@tag{i}", usedTags[i]);
                // @tagCount exists only when tags do, just like the HAVING clause that compares
                // against it.
                if (usedTags.Count > 0)
                    cmd.Parameters.AddWithValue("@tagCount", usedTags.Count);

                var results = new List<(string, string)>();
                var seenPairs = new HashSet<(string, string)>();

                using var rdr = await cmd.ExecuteReaderAsync(token);
                // LIMIT caps the rows first, then repeated (prefixed path, name) pairs are
                // dropped, so fewer than maxResults pairs can come back.
                while (await rdr.ReadAsync(token) && results.Count < maxResults)
                {
                    token.ThrowIfCancellationRequested();
                    string raw = rdr["image_path"].ToString()!;
                    string brand = rdr["brand"].ToString()!;
                    string desc = rdr["name"].ToString()!;
                    var pair = (PrependFolderPrefix(raw, brand), desc);
                    if (seenPairs.Add(pair))
                        results.Add(pair);
                }
                return results;
            }
            else
            {
                // Same ordering as the search union: by name ignoring case, then user rows ahead
                // of symbol rows with the same name.
                string finalSql = $@"
                    SELECT image_path,
                        brand,
                        name
                    FROM (
                        {wrapped}
                    UNION ALL
                        {userOnlySql}
                    ) AS combined
                    ORDER BY name COLLATE NOCASE ASC,
                        priority DESC
                    LIMIT {maxResults};
                ";
                cmd = new SQLiteCommand(finalSql, connection);

                // Always bind exactName for either query
                cmd.Parameters.AddWithValue("@exactName", exactName);

                for (int i = 0; i < usedBrands.Count; i++)
                    cmd.Parameters.AddWithValue($"@brand{i}", usedBrands[i]);
                for (int i = 0; i < usedLanguages.Count; i++)
                    cmd.Parameters.AddWithValue($"@lang{i}", usedLanguages[i]);
                for (int i = 0; i < usedTags.Count; i++)
                    cmd.Parameters.AddWithValue($"@tag{i}", usedTags[i]);
                if (usedTags.Count > 0)
                    cmd.Parameters.AddWithValue("@tagCount", usedTags.Count);

                var results = new List<(string, string)>();
                var seenPairs = new HashSet<(string, string)>();

                using var rdr = await cmd.ExecuteReaderAsync(token);
                while (await rdr.ReadAsync(token) && results.Count < maxResults)
                {
                    token.ThrowIfCancellationRequested();
                    string raw = rdr["image_path"].ToString()!;
                    string brand = rdr["brand"].ToString()!;
                    string desc = rdr["name"].ToString()!;
                    var pair = (PrependFolderPrefix(raw, brand), desc);
                    if (seenPairs.Add(pair))
                        results.Add(pair);
                }
                return results;
            }
        }

        /// <summary>
        /// Opens a new connection whenever there is none or the current one is not open; it returns
        /// true or lets an exception from Open propagate, never false. Version=3 in the connection
        /// string selects the SQLite 3 format.
        /// </summary>
        private bool EnsureDbConnection()
        {
            if (connection == null || connection.State != ConnectionState.Open)
            {
                connection = new SQLiteConnection($"Data Source={DBPath};Version=3;");
                connection.Open();
            }
            return true;
        }

        /// <summary>
        /// Stores the list as the brand filter after adding "User" when it is absent, so user-added
        /// images pass the brand filter. The caller's own list object is modified and kept.
        /// </summary>
        public void SetBrands(List<string> brands)
        {
            if (!brands.Contains("User"))
                brands.Add("User");

            Brands = brands ?? [];
        }

        /// <summary>
        /// Expects database codes such as "IT"; a null list becomes empty, which removes the
        /// language filter from both query builders.
        /// </summary>
        public void SetLanguages(List<string> languages)
        {
            Languages = languages ?? [];
        }

        /// <summary>
        /// Display name of the first language code, e.g. "IT" gives "Italiano".
        /// </summary>
        public string GetCurrentFirstlanguage()
        {
            return DbLanguageToStringLanguage(Languages.FirstOrDefault()!);
        }

        /// <summary>
        /// A null or empty list drops the tag join and the HAVING clause from both query builders.
        /// </summary>
        public void SetTags(List<string> tags)
        {
            Tags = tags ?? [];
        }

        /// <summary>
        /// Each distinct language code in the names table, converted to its display name; codes not
        /// in LanguageMap are returned as stored.
        /// </summary>
        public List<string> GetAvailableLanguages()
        {
            if (!CheckDatabaseValidity()) return [];

            var result = new List<string>();
            using var cmd = new SQLiteCommand("SELECT DISTINCT language FROM names", connection);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
                result.Add(DbLanguageToStringLanguage(reader["language"].ToString()!));

            return result;
        }

        /// <summary>
        /// Reads distinct non-empty tag names from the tag column for the given language, which may
        /// be a display name or a database code. The column name is placed in the SQL text, so it
        /// passes through ToColumnSuffix first, and "ru" is mapped to name_RU explicitly.
        /// </summary>
        public List<string> GetAvailableTagsByLanguage(string language)
        {
            if (!CheckDatabaseValidity()) return new List<string>();


            string trueLanguage = GetDbLanguageFromString(language);


            var result = new List<string>();
            // E.g. "Deutsch" becomes "DE" and column name_DE; "en-US" gives name_en_US.
            string colSuffix = ToColumnSuffix(trueLanguage);
            string tagColumn = $"name_{colSuffix}";
            if (trueLanguage == "ru") tagColumn = "name_RU";

            string queryText = $"SELECT DISTINCT {tagColumn} AS tagName FROM tags WHERE {tagColumn} IS NOT NULL ORDER BY type ASC";

            using var cmd = new SQLiteCommand(queryText, connection);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                string tagName = reader["tagName"].ToString()!;
                if (!string.IsNullOrEmpty(tagName))
                    result.Add(tagName);

            }
            return result;
        }

        /// <summary>
        /// Links name to the image at filePath as a user entry, creating the name row and image row
        /// when missing. All steps share one transaction on a worker thread, so an exception before
        /// Commit rolls back when the transaction is disposed. Returns false only when the database
        /// is unavailable.
        /// </summary>
        public async Task<bool> AddImageNameAsync(string name, string filePath)
        {
            if (!CheckDatabaseValidity()) return false;
            // Stored paths carry no brand folder, so the prefix added by the searches is removed
            // before lookup, e.g. "SS" + separator + "food/apple.png" becomes "food/apple.png"
            // with platform separators.
            filePath = RemoveFolderPrefixAndNormalize(filePath);
            await Task.Run(() =>
            {
                using var tx = connection.BeginTransaction();

                // A name is found by its text alone, so an existing row in another language is
                // reused.
                int nameId = GetOrAddNameId(name, tx);
                int? imageIdOpt = GetImageId(filePath, tx);
                int imageId;

                if (imageIdOpt.HasValue)
                {
                    imageId = imageIdOpt.Value;
                }
                else
                {
                    // A path not yet stored becomes a new image with brand "User";
                    // last_insert_rowid in the same command returns its id.
                    using var imgCmd = new SQLiteCommand("INSERT INTO images (image_path, brand) VALUES (@filePath, @brand); SELECT last_insert_rowid();", connection, tx);
                    imgCmd.Parameters.AddWithValue("@filePath", filePath);
                    imgCmd.Parameters.AddWithValue("@brand", "User");
                    object result = imgCmd.ExecuteScalar();
                    if (result != null && int.TryParse(result.ToString(), out int parsed))
                        imageId = parsed;
                    else
                        throw new Exception("Failed to insert new image.");
                }

                // Skips the insert when this user link already exists, so adding the same pair
                // twice leaves one row.
                if (!WordImageExists(nameId, imageId, tx))
                {
                    using var wcmd = new SQLiteCommand("INSERT INTO word_image (name_id, image_id, AddedByUser) VALUES (@nameId, @imageId, 1)", connection, tx);
                    wcmd.Parameters.AddWithValue("@nameId", nameId);
                    wcmd.Parameters.AddWithValue("@imageId", imageId);
                    wcmd.ExecuteNonQuery();
                }

                tx.Commit();
            });
            return true;
        }

        /// <summary>
        /// Deletes the user link between name and image, then deletes the name or image when no
        /// link of any kind still uses it. When either is unknown it only commits, and it still
        /// returns true.
        /// </summary>
        public async Task<bool> RemoveImageNameAsync(string name, string filePath)
        {
            if (!CheckDatabaseValidity()) return false;
            filePath = RemoveFolderPrefixAndNormalize(filePath);
            await Task.Run(() =>
            {
                using var tx = connection.BeginTransaction();
                int? nameId = GetNameId(name, tx);
                int? imageId = GetImageId(filePath, tx);

                if (nameId.HasValue && imageId.HasValue)
                {
                    using var wcmd = new SQLiteCommand("DELETE FROM word_image WHERE name_id = @nameId AND image_id = @imageId AND AddedByUser = 1", connection, tx);
                    wcmd.Parameters.AddWithValue("@nameId", nameId.Value);
                    wcmd.Parameters.AddWithValue("@imageId", imageId.Value);
                    wcmd.ExecuteNonQuery();

                    // The orphan checks run after the delete in the same transaction, so the
                    // removed link no longer counts.
                    RemoveOrphanName(nameId.Value, tx);
                    RemoveOrphanImage(imageId.Value, tx);
                }
                tx.Commit();
            });
            return true;
        }

        /// <summary>
        /// Works as remove then add, each in its own transaction; a null newName or newFilePath
        /// keeps the old value.
        /// </summary>
        public async Task<bool> UpdateImageNameAsync(string oldName, string oldFilePath, string? newName = null, string? newFilePath = null)
        {
            bool result = await RemoveImageNameAsync(oldName, oldFilePath);
            if (result) result = await AddImageNameAsync(newName ?? oldName, newFilePath ?? oldFilePath);
            return result;
        }

        /// <summary>
        /// Build query string from user-language, user-brands, user-tags
        /// </summary>
        private string BuildSearchQuery(
            List<string> usedBrands,
            List<string> usedLanguages,
            List<string> usedTags,
            bool startsWith)
        {
            // Emits the placeholders @brand0.., @lang0.., @tag0.., @tagCount and @nameSearch;
            // callers must bind them in the same list order.
            var sb = new StringBuilder();
            sb.Append("SELECT i.image_path, i.brand, n.text AS name ");
            sb.Append("FROM images i ");
            sb.Append("JOIN word_image wi ON wi.image_id = i.id ");
            sb.Append("JOIN names n ON wi.name_id = n.id ");

            // Tags are joined only when a language is also set, because the tag column is chosen
            // from the first language.
            if (usedTags.Count > 0 && usedLanguages.Count > 0)
            {
                sb.Append("JOIN image_tag it ON it.image_id = i.id ");
                sb.Append("JOIN tags t ON t.id = it.tag_id ");
            }

            // WHERE 1=1 lets every filter below start with AND whether or not an earlier filter
            // was added.
            sb.Append("WHERE 1=1 ");

            // brand filter
            if (usedBrands.Count > 0)
            {
                sb.Append("AND i.brand IN (");
                // For two brands this yields "AND i.brand IN (@brand0, @brand1)".
                sb.Append(string.Join(", ", usedBrands.Select((_, i) => $"@brand{i}")));
                sb.Append(") ");
            }

            // language filter
            if (usedLanguages.Count > 0)
            {
                sb.Append("AND n.language IN (");
                sb.Append(string.Join(", ", usedLanguages.Select((_, i) => $"@lang{i}")));
                sb.Append(") ");
            }

            // name search with NOCASE (on top of default BINARY collation)
            sb.Append("AND n.text LIKE @nameSearch COLLATE NOCASE ");

            // tags filter:
            if (usedTags.Count > 0 && usedLanguages.Count > 0)
            {
                // Tags are matched in the first language's column only, e.g. "IT" gives t.name_IT;
                // other languages in the list do not affect tags.
                var first = ToColumnSuffix(usedLanguages.First());
                string lcol = $"t.name_{first}";
                sb.Append($"AND {lcol} IN (");
                sb.Append(string.Join(", ", usedTags.Select((_, i) => $"@tag{i}")));
                sb.Append(") ");

                // Keep only images that carry every requested tag
                sb.Append("GROUP BY i.id ");
                // After the IN filter, each image keeps only rows with requested tags, so
                // requiring @tagCount distinct names keeps images carrying every tag: tags [food,
                // fruit] keep an image tagged food, fruit and red but drop one tagged only food. A
                // tag listed twice raises @tagCount above any reachable count.
                sb.Append($"HAVING COUNT(DISTINCT {lcol}) = @tagCount ");
            }
            else
            {
                // Grouping by image returns each image once even when several of its names match;
                // SQLite then takes name and brand from one row of the group.
                sb.Append("GROUP BY i.id ");
            }

            // Callers strip this ORDER BY before nesting the query.
            sb.Append("ORDER BY n.text COLLATE NOCASE ASC");

            return sb.ToString();
        }

        private string BuildExactQuery(
            List<string> usedBrands,
            List<string> usedLanguages,
            List<string> usedTags)
        {
            StringBuilder sb = new();
            sb.Append("SELECT i.image_path, i.brand, n.text AS name ");
            sb.Append("FROM images i ");
            sb.Append("JOIN word_image wi ON wi.image_id = i.id ");
            sb.Append("JOIN names n ON wi.name_id = n.id ");

            if (usedTags.Count > 0 && usedLanguages.Count > 0)
            {
                sb.Append("JOIN image_tag it ON it.image_id = i.id ");
                sb.Append("JOIN tags t ON t.id = it.tag_id ");
            }

            // EXACT NAME MATCH—no trailing “%”
            sb.Append("WHERE LOWER(n.text) = @exactName ");

            if (usedBrands.Count > 0)
            {
                sb.Append("AND i.brand IN (");
                sb.Append(string.Join(", ", usedBrands.Select((_, i) => $"@brand{i}")));
                sb.Append(") ");
            }

            if (usedLanguages.Count > 0)
            {
                sb.Append("AND n.language IN (");
                sb.Append(string.Join(", ", usedLanguages.Select((_, i) => $"@lang{i}")));
                sb.Append(") ");
            }

            if (usedTags.Count > 0 && usedLanguages.Count > 0)
            {
                var first = ToColumnSuffix(usedLanguages.First());
                string lcol = $"t.name_{first}";
                sb.Append($"AND {lcol} IN (");
                sb.Append(string.Join(", ", usedTags.Select((_, i) => $"@tag{i}")));
                sb.Append(") ");

                sb.Append("GROUP BY i.id ");
                sb.Append($"HAVING COUNT(DISTINCT {lcol}) = @tagCount ");
            }
            else
            {
                sb.Append("GROUP BY i.id ");
            }

            sb.Append("ORDER BY n.text COLLATE NOCASE ASC");

            return sb.ToString();
        }

        /// <summary>
        /// Turns a database language code into a column suffix that only holds letters, digits and underscores.
        /// </summary>
        private static string ToColumnSuffix(string language)
        {
            // Hyphens become underscores and every other character outside letters, digits and
            // underscore is removed, e.g. "PT-BR" becomes "PT_BR", so the result can be placed
            // into a column name in SQL text.
            return Regex.Replace(language.Replace("-", "_"), "[^A-Za-z0-9_]", string.Empty);
        }

        // Helper stuff
        private int GetOrAddNameId(string name, SQLiteTransaction transaction)
        {
            int? existingId = GetNameId(name, transaction);
            if (existingId.HasValue)
                return existingId.Value;

            using var command = new SQLiteCommand(
                "INSERT INTO names (text, language) VALUES (@name, @language); SELECT last_insert_rowid();", connection, transaction);

            command.Parameters.AddWithValue("@name", name);
            // The new name takes the first current language code; with an empty list the parameter
            // value is null.
            command.Parameters.AddWithValue("@language", Languages.FirstOrDefault());
            object result = command.ExecuteScalar();

            if (result != null && int.TryParse(result.ToString(), out int parsed))
                return parsed;
            else
                throw new Exception("Failed to insert new name.");
        }

        /// <summary>
        /// ExecuteScalar reads the first row, so when several names share this text one id is
        /// picked; no row gives null.
        /// </summary>
        private int? GetNameId(string name, SQLiteTransaction transaction)
        {
            using var command = new SQLiteCommand(
                "SELECT id FROM names WHERE text = @name", connection, transaction);
            command.Parameters.AddWithValue("@name", name);

            object result = command.ExecuteScalar();
            if (result != null && int.TryParse(result.ToString(), out int parsed))
                return parsed;
            return null;
        }

        /// <summary>
        /// Matches the prefix-free stored form produced by RemoveFolderPrefixAndNormalize exactly.
        /// </summary>
        private int? GetImageId(string filePath, SQLiteTransaction transaction)
        {
            using var command = new SQLiteCommand(
                "SELECT id FROM images WHERE image_path = @filePath",
                connection,
                transaction);

            command.Parameters.AddWithValue("@filePath", filePath);

            object result = command.ExecuteScalar();
            if (result != null && int.TryParse(result.ToString(), out int parsed))
                return parsed;

            return null;
        }

        /// <summary>
        /// Only user-added links count, so a built-in link between the same pair does not stop a
        /// user link being inserted.
        /// </summary>
        private bool WordImageExists(int nameId, int imageId, SQLiteTransaction transaction)
        {
            using var command = new SQLiteCommand(
                "SELECT COUNT(*) FROM word_image WHERE name_id = @nameId AND image_id = @imageId AND AddedByUser = 1", connection, transaction);
            command.Parameters.AddWithValue("@nameId", nameId);
            command.Parameters.AddWithValue("@imageId", imageId);

            object result = command.ExecuteScalar();
            if (result != null && int.TryParse(result.ToString(), out int count))
                return count > 0;
            return false;
        }

        /// <summary>
        /// Deletes the name only when no link, user-added or built-in, still refers to it.
        /// </summary>
        private void RemoveOrphanName(int nameId, SQLiteTransaction transaction)
        {
            using var command = new SQLiteCommand(
                "SELECT COUNT(*) FROM word_image WHERE name_id = @nameId", connection, transaction);
            command.Parameters.AddWithValue("@nameId", nameId);

            object result = command.ExecuteScalar();
            if (result != null && int.TryParse(result.ToString(), out int count) && count == 0)
            {
                using var delCmd = new SQLiteCommand(
                    "DELETE FROM names WHERE id = @nameId", connection, transaction);
                delCmd.Parameters.AddWithValue("@nameId", nameId);
                delCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes the image only when no link of either kind still refers to it.
        /// </summary>
        private void RemoveOrphanImage(int imageId, SQLiteTransaction transaction)
        {
            using var command = new SQLiteCommand(
                "SELECT COUNT(*) FROM word_image WHERE image_id = @imageId", connection, transaction);
            command.Parameters.AddWithValue("@imageId", imageId);

            object result = command.ExecuteScalar();
            if (result != null && int.TryParse(result.ToString(), out int count) && count == 0)
            {
                using var delCmd = new SQLiteCommand("DELETE FROM images WHERE id = @imageId", connection, transaction);
                delCmd.Parameters.AddWithValue("@imageId", imageId);
                delCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Turns a stored relative path into one under the brand's folder, e.g. "food/apple.png"
        /// with brand "SymbolStix" becomes SS, food and apple.png joined by the platform separator;
        /// other brands such as "User" keep the path without prefix. Empty or whitespace paths come
        /// back unchanged.
        /// </summary>
        private string PrependFolderPrefix(string imagePath, string brand)
        {
            if (string.IsNullOrWhiteSpace(imagePath))
                return imagePath;

            var subFolder = brand switch
            {
                "ARASAAC" => araasacFolder,
                "SymbolStix" => symbolstixFolder,
                "Metacom" => metacomFolder,
                _ => string.Empty
            };

            // Splitting on both slash kinds and recombining with Path.Combine rewrites separators
            // for the current platform and drops empty segments from doubled slashes.
            var normalized = imagePath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);

            return string.IsNullOrEmpty(subFolder)
                ? Path.Combine(normalized)
                : Path.Combine([subFolder, .. normalized]);
        }

        /// <summary>
        /// Reverses PrependFolderPrefix: removes at most one known brand folder from the start,
        /// ignoring case, then collapses runs of / or \ into one platform separator and drops any
        /// leading separator.
        /// </summary>
        private string RemoveFolderPrefixAndNormalize(string imagePath)
        {
            string[] knownFolders = { araasacFolder, symbolstixFolder, metacomFolder };
            foreach (var folder in knownFolders)
            {
                if (!string.IsNullOrEmpty(folder))
                {
                    string nested = Path.Combine(folder, string.Empty);
                    if (imagePath.StartsWith(nested, StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the folder name is cut here; the separator after it is removed by
                        // the TrimStart below, e.g. "MCOM/a/b.png" becomes "a/b.png" with platform
                        // separators.
                        imagePath = imagePath.Substring(nested.Length);
                        break;
                    }
                }
            }

            // E.g. "a//b\\c.png" becomes a, b and c.png joined by single platform separators.
            imagePath = Regex.Replace(imagePath, @"[\\/]+", Path.DirectorySeparatorChar.ToString()).TrimStart(Path.DirectorySeparatorChar);
            return imagePath;
        }

        /// <summary>
        /// Maps the settings enum to a database code; English maps to "en-US" rather than "EN", and
        /// any value not listed also falls back to "en-US".
        /// </summary>
        private static string LanguageToDatabaseLanguage(Language lang)
        {
            return lang switch
            {
                Language.Italiano => "IT",
                Language.English => "en-US",
                Language.Deutsch => "DE",
                Language.Español => "ES",
                Language.Русский => "ru",
                _ => "en-US"
            };
        }

        /// <summary>
        /// Codes not in the map come back unchanged, so callers always get a string to display.
        /// </summary>
        public static string DbLanguageToStringLanguage(string dbLanguage)
        {
            if (LanguageMap.TryGetValue(dbLanguage, out string? human))
                return human;

            return dbLanguage;
        }

        /// <summary>
        /// Inverse lookup, also ignoring case, e.g. "italiano" gives "IT"; strings that are not
        /// display names are returned as given.
        /// </summary>
        public static string GetDbLanguageFromString(string displayLanguage)
        {
            if (DisplayToDbMap.TryGetValue(displayLanguage, out string? dbLang))
                return dbLang;

            return displayLanguage; // if it's truly already one of the DB language keys, or unknown
        }

        /// <summary>
        /// Unhooks the settings handler, closes the connection and disposes the token source; Init
        /// also calls it before anything is set up, which the null checks allow. The closed
        /// connection object stays in the field, and EnsureDbConnection replaces it since it is no
        /// longer open.
        /// </summary>
        public void Dispose()
        {
            if (currentStateService.CurrentUserSettings != null)
                currentStateService.CurrentUserSettings.PropertyChanged -= OnUserSettingsPropertyChanged;

            if (connection != null)
                connection.Close();

            searchCancellationTokenSource?.Dispose();
        }
    }
}
