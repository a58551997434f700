/*
 * Builds the view model behind the DDocs panel, whose current value is a DDocsConfiguration. Init
 * must run before CurrentLanguage is read with a selection stored. Init attaches the player
 * service's shared TextDocumentsHelper, creating it on first use, and fills AvailableLanguages
 * with one entry per dictionary database found on disk. CurrentLanguage then maps the stored
 * selection onto those entries by name, and writes go straight to the configuration's
 * SelectedLanguage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;

namespace Matrix.View.Controls.IControls.DDocs
{
    public class DDocsViewModel : VMPluginContent<DDocsConfiguration>
    {



        /// <summary>
        /// After Init, refers to the same instance the player service holds, so view models that
        /// ran Init share one helper.
        /// </summary>
        public TextDocumentsHelper CurrentIControlHelper { get; set; }

        public List<Languages> AvailableLanguages { get; set; }
        /// <summary>
        /// Returns the entry of AvailableLanguages whose LanguageName matches the stored selection,
        /// so the panel binds to the instance shown in the list rather than the stored one. Returns
        /// null if the stored language's dictionary is no longer installed, because no entry
        /// matches.
        /// </summary>
        public Languages CurrentLanguage
        {
            get
            {
                Languages result = null;

                if (this.CurrentValue?.SelectedLanguage != null)
                {
                    result = this.AvailableLanguages.FirstOrDefault(l => l.LanguageName == this.CurrentValue?.SelectedLanguage.LanguageName);
                }

                return result;
            }
            set
            {
                // Dereferences CurrentValue without a null check, so a configuration must be
                // loaded. The change test compares against the stored instance, not the list entry
                // the getter returns: choosing the listed English entry while the stored English
                // object is a different instance still raises a change carrying the old object.
                bool changed = !ReferenceEquals(CurrentValue.SelectedLanguage, value);
                Languages oldLanguage = CurrentValue.SelectedLanguage;
                CurrentValue.SelectedLanguage = value;
                if (changed)
                {
                    OnPropertyChanged(oldLanguage, nameof(CurrentLanguage));
                }
            }
        }

        /// <summary>
        /// The query predicate returns false for every Content, and true is passed for
        /// NoSetCurrent.
        /// </summary>
        public DDocsViewModel() : base(x => false, null, true)
        {

        }

        public DDocsViewModel(Expression<Func<Content, bool>> query = null,
                                Includes<Content>? Includes = default,
                                bool NoSetCurrent = false) : base (query, Includes, NoSetCurrent)
        {

        }
        /// <summary>
        /// Copies the query, includes and NoSetCurrent flag of an existing view model into a new
        /// one of this type.
        /// </summary>
        public DDocsViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
                
        }

        public override void Init()
        {
            // Creates the helper only when the player service has none, so later calls reuse the
            // same object.
            if (AppViewModel.App.PlayerService.CurrentTextDocumentsHelper == null)
            {
                AppViewModel.App.PlayerService.CurrentTextDocumentsHelper = new TextDocumentsHelper();
            }

            CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentTextDocumentsHelper;

            // Keeps an existing list rather than replacing it, so a repeated Init appends the
            // found languages again after the earlier entries.
            AvailableLanguages = AvailableLanguages ?? new List<Languages>();

            // Dictionary files are looked up directly in the per-user local application data
            // folder, one fixed file name per language.
            var databaseFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            var combineFile = Path.Combine(databaseFolderPath, "Dictionary_ITA.db");

            // Entries are added in the order checked and only for files that exist. If just the
            // ENU and FRA files are present, the list is English then Français; if none exist, it
            // stays empty and CurrentLanguage returns null.
            if (File.Exists(combineFile))
            {
                AvailableLanguages.Add(new Languages() { LanguageName = "Italiano", IsAvailable = true, LanguageFlag = @"Images\Italy.png", LanguageDetail = "I suggerimenti verranno visualizzati in Italiano" });
            }

            combineFile = Path.Combine(databaseFolderPath, "Dictionary_ENU.db");
            if (File.Exists(combineFile))
            {
                AvailableLanguages.Add(new Languages() { LanguageName = "English", IsAvailable = true, LanguageFlag = @"Images\Us.png", LanguageDetail = "Suggested words will be displayed in English" });
            }

            combineFile = Path.Combine(databaseFolderPath, "Dictionary_DEU.db");
            if (File.Exists(combineFile))
            {
                AvailableLanguages.Add(new Languages() { LanguageName = "Deutsch", IsAvailable = true, LanguageFlag = @"Images\Germany.png", LanguageDetail = "Wörter werden in deutscher Sprache vorgeschlagen" });
            }

            combineFile = Path.Combine(databaseFolderPath, "Dictionary_FRA.db");
            if (File.Exists(combineFile))
            {
                AvailableLanguages.Add(new Languages() { LanguageName = "Français", IsAvailable = true, LanguageFlag = @"Images\France.png", LanguageDetail = "Les mots suggérés seront affichés en français" });
            }

            combineFile = Path.Combine(databaseFolderPath, "Dictionary_ESN.db");
            if (File.Exists(combineFile))
            {
                AvailableLanguages.Add(new Languages() { LanguageName = "Español", IsAvailable = true, LanguageFlag = @"Images\Spain.png", LanguageDetail = "Las palabras sugeridas se mostrarán en español" });
            }

            combineFile = Path.Combine(databaseFolderPath, "Dictionary_RUS.db");
            if (File.Exists(combineFile))
            {
                AvailableLanguages.Add(new Languages() { LanguageName = "Русский", IsAvailable = true, LanguageFlag = @"Images\Spain.png", LanguageDetail = "Русский" });
            }


        }
    }
}
