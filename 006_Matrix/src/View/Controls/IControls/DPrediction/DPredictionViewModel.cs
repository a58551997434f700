/*
 * View model for a word-prediction control whose stored configuration is a PredictionConf. Init
 * takes the player service's shared TextHelper, creating it first if there is none, so this
 * control and the player work on one helper. It then rebuilds AvailableLanguages from the
 * dictionary database files present in the local application-data folder and initialises the
 * commands. CurrentLanguage reads the language saved in the configuration but returns the matching
 * AvailableLanguages entry, so Init must run before it can return anything but null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;

using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;

namespace Matrix.View.Controls.IControls.DPrediction
{
    public class DPredictionViewModel : VMPluginContent<PredictionConf>
    {
        #region Properties


        #region Data bound properties
        public string Letter { get; set; }

        #endregion

        #region Command bound properties
        public ICommand GoCommand { get; protected set; }
        public ICommand AddMJCommand { get; protected set; }
        public ICommand AddWordCommand { get; protected set; }
        public ICommand AddAliasCommand { get; protected set; }

        public ICommand RemoveWordCommand { get; protected set; }
        #endregion

        #region Internal bound properties
        /// <summary>
        /// Set by Init to the same TextHelper instance the player service holds, and left unchanged
        /// when no App exists.
        /// </summary>
        public TextHelper CurrentIControlHelper { get; set; }

        /// <summary>
        /// The getter matches by LanguageName, so it returns the list's own instance rather than
        /// the stored one. The setter writes straight to CurrentValue, so CurrentValue must not be
        /// null when it is set.
        /// </summary>
        public Matrix.Shared.Utility.Languages CurrentLanguage
        {
            get
            {
                Matrix.Shared.Utility.Languages result = null;
                if (CurrentValue?.SelectedLanguage != null)
                {
                    // Yields null when the stored language's dictionary file is no longer
                    // installed, or when AvailableLanguages is still null because Init has not
                    // run.
                    result = AvailableLanguages?.FirstOrDefault(l => l.LanguageName == (this.CurrentValue?.SelectedLanguage.LanguageName));
                }
                return result;
            }
            set
            {
                var changed = this.CurrentValue.SelectedLanguage != value;
                var oldValue = this.CurrentValue.SelectedLanguage;
                this.CurrentValue.SelectedLanguage = value;
                // OnPropertyChanged is called with the previous language, and only when the !=
                // operator reports a difference.
                if (changed)
                {
                    this.OnPropertyChanged(oldValue);
                }
            }
        }

        /// <summary>
        /// Null until Init runs. Each Init call replaces it with a new list of new Languages
        /// instances.
        /// </summary>
        public List<Matrix.Shared.Utility.Languages> AvailableLanguages { get; set; }

        #endregion

        #endregion

        #region Constructors
        /// <summary>
        /// The query x =&gt; false matches no Content, there are no includes, and NoSetCurrent is
        /// true.
        /// </summary>
        public DPredictionViewModel() : base(x => false, null, true)
        {
        }
        public DPredictionViewModel(System.Linq.Expressions.Expression<Func<Shared.Models.Content, bool>> query = null, Includes<Shared.Models.Content> Includes = null, bool NoSetCurrent = false) : base (query, Includes, NoSetCurrent)
        {
        }
        /// <summary>
        /// Copies the query, includes and NoSetCurrent flag of another view model, so both select
        /// the same content.
        /// </summary>
        public DPredictionViewModel(ViewModelBase<Shared.Models.Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }
        #endregion

        #region Methods

        #region Initalisation methods
        public override void Init()
        {
            // With no App instance, no helper is taken or created, but the languages and commands
            // are still set up.
            if (AppViewModel.App != null)
            {
                // The helper is created lazily on the shared service so that later readers get
                // this same instance.
                if (AppViewModel.App.PlayerService.CurrentTextHelper == null)
                {
                    AppViewModel.App.PlayerService.CurrentTextHelper = new TextHelper();
                }
                CurrentIControlHelper = AppViewModel.App.PlayerService.CurrentTextHelper;
            }
            var folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

            // Rebuilt from scratch on each call, so a dictionary added or removed since the last
            // call is picked up.
            AvailableLanguages = new List<Shared.Utility.Languages> { };

            // The order of these checks fixes the list order. For example, if only
            // Dictionary_ENU.db and Dictionary_FRA.db exist, the list is English then Français.
            if (File.Exists(Path.Combine(folder, "Dictionary_ITA.db")))
                AvailableLanguages.Add(new Matrix.Shared.Utility.Languages()
                {
                    LanguageName = "Italiano",
                    IsAvailable = true,
                    LanguageFlag = "Images\\Italy.png",
                    LanguageDetail = "I suggerimenti verranno visualizzati in Italiano"
                });

            if (File.Exists(Path.Combine(folder, "Dictionary_ENU.db")))
                AvailableLanguages.Add(new Matrix.Shared.Utility.Languages()
                {
                    LanguageName = "English",
                    IsAvailable = true,
                    LanguageFlag = "Images\\UK.png",
                    LanguageDetail = "Suggested words will be displayed in English"
                });
            if (File.Exists(Path.Combine(folder, "Dictionary_DEU.db")))
                AvailableLanguages.Add(new Matrix.Shared.Utility.Languages()
                {
                    LanguageName = "Deutsch",
                    IsAvailable = true,
                    LanguageFlag = "Images\\Germany.png",
                    LanguageDetail = "Wörter werden in deutscher Sprache vorgeschlagen"
                }); 
            if (File.Exists(Path.Combine(folder, "Dictionary_FRA.db")))
                AvailableLanguages.Add(new Matrix.Shared.Utility.Languages()
                {
                    LanguageName = "Français",
                    IsAvailable = true,
                    LanguageFlag = "Images\\France.png",
                    LanguageDetail = "Les mots suggérés seront affichés en français"
                }); 
            if (File.Exists(Path.Combine(folder, "Dictionary_ESN.db")))
                AvailableLanguages.Add(new Matrix.Shared.Utility.Languages()
                {
                    LanguageName = "Español",
                    IsAvailable = true,
                    LanguageFlag = "Images\\Spain.png",
                    LanguageDetail = "Las palabras sugeridas se mostrarán en español"
                });
            if (File.Exists(Path.Combine(folder, "Dictionary_HUN.db")))
                AvailableLanguages.Add(new Matrix.Shared.Utility.Languages()
                {
                    LanguageName = "Magyar",
                    IsAvailable = true,
                    LanguageFlag = "Images\\Hungary.png",
                    LanguageDetail = "A javaslatok olasz nyelven jelennek meg"
                });
            if (File.Exists(Path.Combine(folder, "Dictionary_RUS.db")))
                AvailableLanguages.Add(new Matrix.Shared.Utility.Languages()
                {
                    LanguageName = "Русский",
                    IsAvailable = true,
                    LanguageFlag = "Images\\Hungary.png",
                    LanguageDetail = "Русский"
                });


            // Called after the language list is built.
            this.InitStaticCommands();
        }
        #endregion

        #endregion
    }
}
