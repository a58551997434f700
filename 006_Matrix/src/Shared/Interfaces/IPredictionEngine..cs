/*
 * Declares a disposable word-prediction engine that holds its generator, next-word list,
 * prohibited words, prediction cell view models, database context and user settings. It checks
 * words and aliases, splits text into words and fills autocompletion from a word list. It also
 * updates most-used word data and shows verb suggestions for given pronouns, tenses and gender at
 * a cursor position.
 */
using System.Collections.Generic;
using Matrix.Shared.ViewModels;
using System.Threading.Tasks;
using Matrix.Shared.Models;
using Matrix.Shared.Enums;
using Matrix.View.Controls.IControls.PredictionCell;
using System.Collections.ObjectModel;
using System;

namespace Matrix.Shared.Interfaces;

public interface IPredictionEngine : IDisposable
{
    object Generator { get; set; }

    List<string> CurrentNextWordList { get; set; }

    List<string> ProhibitedWords { get; set; }

    List<PredictionCellViewModel> PredictionCellsVMInPlayer { get; set; }

    PredictionDbContext TextPredictionDbContext { get; set; }

    UserSettings UserSettings { get; set; }

    void Init();

    Language GetSelectedLanguage();

    Language GetLanguage(string language);

    bool CheckWordPresence(string inputString);

    ILetterTable GetRow(string word);
    /// <summary>
    /// A dictionary keyed by bool holds at most two entries, one for true and one for false.
    /// </summary>
    Dictionary<bool, string> CheckWord(string word);
    ObservableCollection<ILetterTable> GetAliases();

    List<string> GetWordsList(string text);

    Task AutoCompleteOnValueChangedAsync(List<string> wordsList, bool nextWordsPrediction);

    void MostUsedPredictionSuggestion();
    Task UpdateTablesWithMostUsedWord(string word);
    void ShowVerbSuggestions(string text, int cursorPosition, List<string> pronouns, List<string> tenses, GrammarGender gender);
}
