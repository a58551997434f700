using Matrix.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Matrix.Services;

namespace Matrix.Shared.Interfaces;

/// <summary>
/// Searches the pictogram symbols database and the user's own named images.
/// </summary>
public interface ISymbolsService
{
    /// <summary>
    /// Initializes the SymbolsService by attempting to locate and open the default symbols database.
    /// If the default database is not found or fails to open, the service falls back to a known
    /// secondary path. Reflection is used to access internal methods of SymbolsDbHelper to get
    /// the default language and available languages.
    /// </summary>
    /// <returns>True if initialization succeeded, otherwise false.</returns>
    bool Init();

    /// <summary>
    /// Releases all resources used by the SymbolsService.
    /// </summary>
    void Dispose();

    /// <summary>
    /// Sets whether to query the SYMBOLS DB looking for several BRANDS, as specified, instead of just the default.
    /// </summary>
    /// <param name="brands"></param>
    void SetBrands(List<string> brands);

    /// <summary>
    /// Sets whether to query the SYMBOLS DB looking for several LANGUAGES, as specified, instead of just the default.
    /// </summary>
    /// <param name="languages"></param>
    void SetLanguages(List<string> languages);

    /// <summary>
    /// Sets whether to query the SYMBOLS DB looking for several TAGS, as specified, instead of just the default.
    /// </summary>
    /// <param name="tags"></param>
    void SetTags(List<string> tags);

    /// <summary>
    /// Performs an asynchronous search for images whose name (SymbolName) matches the provided search term,
    /// using default settings for brand, language, and tags stored in the symbols database.
    /// </summary>
    /// <param name="nameSearch">
    /// A single term to query in the SYMBOLS database. If the term starts and ends with a quote, 
    /// the query is wrapped with '%' wildcards on both sides.
    /// </param>
    /// <param name="maxResults">
    /// The maximum number of results to return. If the value is less than or equal to zero, the entire list of query results is returned.
    /// </param>
    /// <returns>
    /// Pairs of the image file path and its description, one for each found image.
    /// Returns null if the search term is empty, if the service is not initialized, or if no image is found.
    /// </returns>
    Task<List<(string ImagePath, string Description)>> SearchImagesAsync(
        string nameSearch,
        int maxResults = 10,
        List<string> overrideBrands = null,
        List<string> overrideLanguages = null,
        List<string> overrideTags = null,
        bool includeUserSymbols = true,
        bool useInnerTextSearchFallback = true,
        CancellationToken externalToken = default(CancellationToken));

    /// <summary>
    /// Performs an asynchronous search to retrieve images, using an exact match on the image name.
    /// </summary>
    /// <param name="nameExactMatch">
    /// The exact string to compare against the SymbolName. Wildcards are not applied in an exact match search,
    /// so the value is used as is.
    /// </param>
    /// <param name="maxResults">
    /// The maximum number of results to return. If the value is less than or equal to zero, 
    /// the entire list using the overriden brands, languages and tags (these defaulting to the instance-stored parameters), is returned.
    /// </param>
    /// <returns>
    /// Pairs of the image file path and its description, one for each found image.
    /// Returns null if the search term is empty, if the service is not initialized, or if no image is found.
    /// </returns>
    Task<List<(string ImagePath, string Description)>> SearchImagesByExactNameAsync(
        string exactName,
        int maxResults = 10,
        List<string> overrideBrands = null,
        List<string> overrideLanguages = null,
        List<string> overrideTags = null,
        bool includeUserSymbols = true,
        CancellationToken externalToken = default(CancellationToken));

    /// <summary>
    /// Appends a new image (specified by its file path) to the IMAGE_NAMES database under the given name.
    /// If the pair already exists, the operation is ignored.
    /// Also, the operation is performed only if includeUserSymbols was set to true previously.
    /// </summary>
    /// <param name="name">The name to associate with the image.</param>
    /// <param name="filePath">The image's file path.</param>
    /// <returns>A Task that returns true upon successful addition, false if an error occurred.</returns>
    Task<bool> AddImageNameAsync(string name, string filePath);

    /// <summary>
    /// Removes an image with the specified name and file path from the database.
    /// Also, the operation is performed only if includeUserSymbols was set to true previously.
    /// </summary>
    /// <param name="name">The name associated with the image.</param>
    /// <param name="filePath">The image's file path.</param>
    /// <returns>A Task that returns true upon successful removal, false if an error occurred.</returns>
    Task<bool> RemoveImageNameAsync(string name, string filePath);

    /// <summary>
    /// Updates the name and/or file path of an image. The name and filePath parameter values are only passed to change those that actually changed.
    /// For example, if only the file changed, then only that changed, and SymbolName is any toggle on null value.
    /// Also, the operation is performed only if includeUserSymbols was set to true previously.
    /// </summary>
    /// <param name="oldName">The current name.</param>
    /// <param name="oldFilePath">The current image path.</param>
    /// <param name="newName">The new name to set.</param>
    /// <param name="newFilePath">The new file path to set.</param>
    /// <returns>A Task that returns true upon successful update, false if an error occurred.</returns>
    Task<bool> UpdateImageNameAsync(
        string oldName,
        string oldFilePath,
        string newName = null,
        string newFilePath = null);

    /// <summary>
    /// Searches for user-created names (via GenericSearch over all entries) and returns a list of 
    /// (description, filePath) suggestions.
    /// </summary>
    /// <returns>A Task that returns a list of suggestions as tuples containing a description and file path.</returns>
    Task<List<TextImageSuggestion>> SearchUserCreatedNames();

    /// <summary>
    /// Scans the SYMBOLS DB (which originally contain its LANGUAGE values in their original local languages, not English) and returns available languages as a list of strings.
    /// </summary>
    /// <returns>A List of string representations of available languages in the SYMBOLS DB.</returns>
    List<string> GetAvailableLanguages();

    /// <summary>
    /// Scans the SYMBOLS DB for tags associated with the current language search and returns available tags as a list of strings.
    /// The language parameter indicates whether to use the one stored in SymbolsService (default or last set), or get available tags for this one
    /// </summary>
    /// <returns>A List of string representations of available tags in the SYMBOLS DB for this language.</returns>
    List<string> GetAvailableTagsByLanguage(string language);

    /// <summary>
    /// Returns the current language filter used in SYMBOLS DB search
    /// </summary>
    /// <returns>A string representing the current SYMBOLS DB search language filter, or "USE DEFAULT" if none was set previously.</returns>
    string GetCurrentFirstlanguage();

    /// <summary>
    /// Checks the current SYMBOLS database validity by attempting to reopen the default
    /// database and verifying that there is at least one entry in SetMembers.
    /// Returns true if the database is valid (has records), otherwise false.
    /// </summary>
    /// <returns>True if database is valid and non-empty; otherwise, false.</returns>
    bool CheckDatabaseValidity();
}
