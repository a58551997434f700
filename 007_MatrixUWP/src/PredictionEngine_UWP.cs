/*
 * Produces word suggestions for a row of prediction cells by combining the Windows text prediction
 * generator, a Hunspell word list and a per-user prediction database opened through Entity
 * Framework Core. Init builds these three from the user's prediction language, and it runs again
 * whenever that setting changes. AutoCompleteOnValueChangedAsync is the main entry point. It
 * chooses either next-word or current-word prediction, and both paths fill the shared
 * CurrentNextWordList, which SplitToCellsListString then deals out across
 * PredictionCellsVMInPlayer. Database tables are found by reflection, using property names built
 * from a word's first character, and words on a fixed prohibited list are removed from both input
 * and output.
 */
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.AAC;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.VerbConjugation;
using Matrix.Shared.ViewModels;
using Microsoft.EntityFrameworkCore;
using Rg.Plugins.Popup.Services;
using Syncfusion.DataSource.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Windows.Data.Text;
using Windows.Foundation;
using Xamarin.Forms;

namespace Matrix.UWP
{
	/// <summary>
	/// Holds the state for a single user and language. Init must have completed with a current user
	/// before any prediction call, because the generator, the word list, CurrentNextWordList and
	/// the database context are created only there.
	/// </summary>
	public class PredictionEngine_UWP : IPredictionEngine, IDisposable
	{
		/// <summary>
		/// Supplies the current user and their settings. It is resolved once in the constructor and
		/// read again on every Init.
		/// </summary>
		private ICurrentStateService currentState { get; set; }
		private TextPredictionGenerator _generator;

		/// <summary>
		/// Untyped access to the generator for callers of the interface. The setter casts, so
		/// assigning an object of any other type throws InvalidCastException.
		/// </summary>
		public object Generator
		{
			get => _generator;
			set => _generator = (TextPredictionGenerator)value;
		}
		/// <summary>
		/// The cell view models that receive suggestions. The cell count sets how many words are
		/// requested: three per cell for next-word prediction, plus the mix used in current-word
		/// prediction.
		/// </summary>
		public List<Matrix.View.Controls.IControls.PredictionCell.PredictionCellViewModel> PredictionCellsVMInPlayer { get; set; }
		public PredictionDbContext TextPredictionDbContext { get; set; }
		/// <summary>
		/// Working buffer for one prediction pass. Each pass clears it or replaces it, fills it in
		/// display order, and then hands it to SplitToCellsListString, which pads it in place with
		/// empty strings.
		/// </summary>
		public List<string> CurrentNextWordList { get; set; }
		public List<string> ProhibitedWords { get; set; }
		public UserSettings UserSettings { get; set; }

		private WeCantSpell.Hunspell.WordList hunspellWordList { get; set; }
		/// <summary>
		/// Replaced on every AutoCompleteOnValueChangedAsync call. The token an earlier call
		/// captured is then cancelled, so that call stops at its next ThrowIfCancellationRequested.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

		/// <summary>
		/// Initializes a new instance of the <see cref="PredictionEngine_UWP"/> class.
		/// </summary>
		public PredictionEngine_UWP()
		{
            // Subscribes before Init runs, so that a later swap of the whole UserSettings object
            // moves the property-change handler to the new instance.
            currentState = Matrix.App.Container.Resolve<ICurrentStateService>();
            currentState.UserSettingsChanged += CurrentState_UserSettingsChanged;

            Init();

		}

        /// <summary>
        /// Moves the property-change subscription from the replaced settings object to the new one,
        /// so language changes keep reaching UserSettings_PropertyChanged. It does not call Init
        /// itself.
        /// </summary>
        private void CurrentState_UserSettingsChanged(object sender, Shared.Utility.Events.PropertyValueChangedEventArgs<UserSettings> e)
        {
            if (e.OldValue != null)
            {
                e.OldValue.PropertyChanged -= UserSettings_PropertyChanged;
            }
            e.NewValue.PropertyChanged += UserSettings_PropertyChanged;
        }

        /// <summary>
        /// Inits engine.
        /// </summary>
        public async void Init()
        {
            // UserSettings is assigned even when no user is logged in, but every other field is
            // built only inside the user branch.
            UserSettings = currentState.CurrentUserSettings;
            if (currentState.CurrentUser != null)
            {
                // Removing the handler before adding it keeps a single subscription, because Init
                // runs again on every language change against the same settings object.
                UserSettings.PropertyChanged -= UserSettings_PropertyChanged;
                UserSettings.PropertyChanged += UserSettings_PropertyChanged;

                var selectedLanguage = GetSelectedLanguage();

                // Turns the Language enum value into the file and generator language tag through
                // the app's resource converter. The same tag names the Hunspell files and
                // configures TextPredictionGenerator.
                var language = (string)(Xamarin.Forms.Application.Current.Resources["SelectedLanguageConverter"] as Helpers.SelectedLanguageConverter).ConvertBack(selectedLanguage, null, null, null);

                // Loads the dictionary from the relative paths Dictionaries/<tag>.dic and
                // Dictionaries/<tag>.aff. GetCombinedWordsAsync uses this word list for spelling
                // suggestions.
                hunspellWordList = WeCantSpell.Hunspell.WordList.CreateFromFiles(Path.Combine("Dictionaries", language + ".dic"), Path.Combine("Dictionaries", language + ".aff"));

                // Recreated on each Init, so any suggestions from the previous language are
                // discarded.
                CurrentNextWordList = new List<string>();

                // Fixed list of lowercase forms. FilterProhibitedWords compares each one
                // case-insensitively against typed words and candidate words.
                ProhibitedWords = new List<string>
                {
                    "affanculo",
                    "anale",
                    "anal",
                    "bagasce",
                    "bagascia",
                    "bagascione",
                    "baldracca",
                    "baldraccacce",
                    "baldraccaccia",
                    "baldracche",
                    "baldraccona",
                    "baldraccone",
                    "bariledimerda",
                    "bastardacce",
                    "bastardacci",
                    "bastardaccia",
                    "bastardaccio",
                    "bastardamadonna",
                    "bastarde",
                    "bastardi",
                    "bastardo",
                    "bastardona",
                    "bastardone",
                    "bastardoni",
                    "battona",
                    "battone",
                    "bocchinara",
                    "bocchinare",
                    "bocchinari",
                    "bocchinaro",
                    "budellodidio",
                    "cacaminchia",
                    "cacare",
                    "cacasotto",
                    "cagacazzo",
                    "cagaminchia",
                    "cagare",
                    "cagasotto",
                    "canacciodidio",
                    "canagliadidio",
                    "caned'allah",
                    "caned'eva",
                    "canedidio",
                    "cazzacci",
                    "cazzaccio",
                    "cazzata",
                    "cazzate",
                    "cazzetti",
                    "cazzetto",
                    "cazzi",
                    "cazzissimo",
                    "cazzo",
                    "cazzona",
                    "cazzone",
                    "cazzoni",
                    "cazzuta",
                    "cazzute",
                    "cazzuti",
                    "cazzutissimo",
                    "cazzuto",
                    "cesso",
                    "checca",
                    "checche",
                    "chiavare",
                    "chiavata",
                    "chiavate",
                    "chiavatona",
                    "chiavatone",
                    "ciucciamelo",
                    "ciucciapalle",
                    "cogliona",
                    "coglionaggine",
                    "coglionare",
                    "coglionata",
                    "coglionate",
                    "coglionatore",
                    "coglionatrice",
                    "coglionatura",
                    "coglionature",
                    "coglionazzi",
                    "coglionazzo",
                    "coglioncelli",
                    "coglioncello",
                    "coglioncini",
                    "coglioncino",
                    "coglione",
                    "coglioneria",
                    "coglionerie",
                    "coglioni",
                    "coprofago",
                    "coprofilo",
                    "cornutoilpapa",
                    "credoana",
                    "cretinetti",
                    "cristod'undio",
                    "cristodecapitato",
                    "cristoincroce",
                    "culattone",
                    "culattoni",
                    "culi",
                    "culo",
                    "culona",
                    "culone",
                    "deficiente",
                    "dio",
                    "diobastardo",
                    "diobestia",
                    "diobestiazza",
                    "dioboia",
                    "diocan",
                    "diocane",
                    "diocannaiolo",
                    "diocapra",
                    "diocoglione",
                    "diocomunista",
                    "diocrasto",
                    "diocristo",
                    "dioculattone",
                    "diofarabutto",
                    "diofascista",
                    "diofinocchio",
                    "dioflagellato",
                    "dioimpestato",
                    "dioimpiccato",
                    "dioladro",
                    "diolebbroso",
                    "diolobotomizzato",
                    "diolurido",
                    "diomaiale",
                    "diomaledetto",
                    "diomerda",
                    "diominchione",
                    "dionegro",
                    "dioporco",
                    "diopoveraccio",
                    "diopovero",
                    "diorotto",
                    "diorottoinculo",
                    "diorutto",
                    "diosbudellato",
                    "dioschifoso",
                    "dioseppellito",
                    "dioserpente",
                    "diostracane",
                    "diostramerda",
                    "diostronzo",
                    "diosventrato",
                    "dioverme",
                    "facciadaculo",
                    "facciadimerda",
                    "fanculo",
                    "fica",
                    "ficata",
                    "ficate",
                    "fichetta",
                    "fichette",
                    "fichetti",
                    "fichetto",
                    "ficona",
                    "ficone",
                    "figa",
                    "figata",
                    "figate",
                    "fighe",
                    "fighetta",
                    "fighette",
                    "fighetti",
                    "fighetto",
                    "figliadicane",
                    "figliadimignotta",
                    "figliadiputtana",
                    "figliaditroia",
                    "figlidicani",
                    "figlidimignotta",
                    "figlidiputtana",
                    "figliditroia",
                    "figliedicani",
                    "figliedimignotta",
                    "figliediputtana",
                    "figlieditroia",
                    "figliodicane",
                    "figliodimignotta",
                    "figliodiputtana",
                    "figlioditroia",
                    "figona",
                    "figone",
                    "figoni",
                    "fottere",
                    "fottiti",
                    "fottuta",
                    "fottute",
                    "fottuti",
                    "fottutissima",
                    "fottutissime",
                    "fottutissimi",
                    "fottutissimo",
                    "fottuto",
                    "fregna",
                    "frocetto",
                    "froci",
                    "frociara",
                    "frociaro",
                    "frociarola",
                    "frociarolo",
                    "frocio",
                    "frocione",
                    "frocioni",
                    "frocissimo",
                    "gay",
                    "gesùcristaccio",
                    "gesùesorcizzato",
                    "gesùhandicappato",
                    "gesùimpasticcato",
                    "gesùmalandato",
                    "gesùradioattivo",
                    "gesùsieropositivo",
                    "gesùstordito",
                    "gesùzozzo",
                    "incazzare",
                    "incazzata",
                    "incazzate",
                    "incazzati",
                    "incazzatissima",
                    "incazzatissime",
                    "incazzatissimi",
                    "incazzatissimo",
                    "incazzato",
                    "inculare",
                    "inculata",
                    "inculate",
                    "infrociato",
                    "leccacazzi",
                    "leccaculi",
                    "leccaculo",
                    "leccafica",
                    "leccafiga",
                    "leccafighe",
                    "leccapalle",
                    "madonna",
                    "madonnaassassinata",
                    "madonnacane",
                    "madonnaimpestata",
                    "madonnaisterica",
                    "madonnalurida",
                    "madonnamaiala",
                    "madonnamongoloide",
                    "madonnanegra",
                    "madonnaputtana",
                    "madonnaschiava",
                    "madonnastregaccia",
                    "madonnasudicia",
                    "madonnasuicida",
                    "madonnasurgelata",
                    "madonnatroia",
                    "madonnaviolentata",
                    "madonnina",
                    "mannaggiacristo",
                    "mannaggiadio",
                    "mannaggiailbattesimo",
                    "mannaggiailclero",
                    "mannaggiaisanti",
                    "mannaggial'arcangelo",
                    "mannaggialabibbia",
                    "mannaggialadiocesi",
                    "mannaggialamadonna",
                    "mannaggialaputtana",
                    "mannaggiapadrepio",
                    "mannaggiasangiuseppe",
                    "merda",
                    "merdacce",
                    "merdaccia",
                    "merdamalcagata",
                    "merdata",
                    "merdate",
                    "merde",
                    "merdina",
                    "merdine",
                    "merdolina",
                    "merdoline",
                    "merdona",
                    "merdone",
                    "merdosa",
                    "merdose",
                    "merdosi",
                    "merdoso",
                    "mezzasega",
                    "mezzeseghe",
                    "mignotta",
                    "mignotte",
                    "minchia",
                    "minchiadura",
                    "minchiaduro",
                    "minchiata",
                    "minchiate",
                    "minchie",
                    "minchione",
                    "minchioni",
                    "mona",
                    "mongoloide",
                    "negra",
                    "negraccia",
                    "negraccio",
                    "negro",
                    "negrona",
                    "negrone",
                    "nerchia",
                    "nuda",
                    "nudi",
                    "nude",
                    "nudo",
                    "patonza",
                    "patonze",
                    "pigliacazzi",
                    "pisciare",
                    "pisciasotto",
                    "pisciata",
                    "pisciatina",
                    "pisciato",
                    "pisciatona",
                    "piscio",
                    "pisciona",
                    "piscione",
                    "piscioni",
                    "pompinara",
                    "pompinare",
                    "pompini",
                    "pompino",
                    "porcamadonna",
                    "porcaputtana",
                    "porcodidio",
                    "porcodio",
                    "porcoilclero",
                    "porcoilsignore",
                    "porn",
                    "porno",
                    "pornografia",
                    "pornostar",
                    "pornoattrice",
                    "pornoattore",
                    "pornografica",
                    "pornografico",
                    "pornografi",
                    "pugnetta",
                    "pugnette",
                    "puppa",
                    "puppamela",
                    "puppamelo",
                    "puppare",
                    "puppe",
                    "puttana",
                    "puttanacce",
                    "puttanaccia",
                    "puttanaeva",
                    "puttanamadonna",
                    "puttanata",
                    "puttanate",
                    "puttane",
                    "puttanella",
                    "puttanelle",
                    "puttaniere",
                    "puttanieri",
                    "puttano",
                    "puttanona",
                    "puttanone",
                    "raspone",
                    "rasponi",
                    "ricchione",
                    "ricchioni",
                    "rincoglionito",
                    "rizzacazzi",
                    "rompicazzi",
                    "rompicazzo",
                    "rompicoglioni",
                    "rottinculo",
                    "sbocchinare",
                    "sbocchinato",
                    "sbocchiniamolo",
                    "sborra",
                    "sborrare",
                    "sborrata",
                    "sborrate",
                    "sborrato",
                    "sborratona",
                    "sburra",
                    "sburrare",
                    "scassacazzo",
                    "scassacoglioni",
                    "scassaminchia",
                    "scazzare",
                    "scazzata",
                    "scazzate",
                    "scazzati",
                    "scazzato",
                    "scopare",
                    "scopata",
                    "scopate",
                    "scroto",
                    "segaiolo",
                    "sexy",
                    "sex",
                    "sesso",
                    "sensuale",
                    "sensuali",
                    "signorebastardo",
                    "spompinare",
                    "spompinata",
                    "spompinato",
                    "spompiniamolo",
                    "stronzata",
                    "stronzate",
                    "stronzetta",
                    "stronzette",
                    "stronzetti",
                    "stronzetto",
                    "stronzina",
                    "stronzine",
                    "stronzini",
                    "stronzino",
                    "stronzo",
                    "stronzoli",
                    "stronzolo",
                    "stronzomalcagato",
                    "stronzona",
                    "stronzone",
                    "stronzoni",
                    "succhiacazzi",
                    "succhiamelo",
                    "succhiaminchia",
                    "succhiapalle",
                    "tarzanelli",
                    "tarzanello",
                    "tetta",
                    "tette",
                    "tettina",
                    "tettine",
                    "tettona",
                    "tettone",
                    "troia",
                    "troiacce",
                    "troiaccia",
                    "troiamadonna",
                    "troie",
                    "troietta",
                    "troiette",
                    "troio",
                    "troiona",
                    "troioncella",
                    "troioncelle",
                    "troione",
                    "trombare",
                    "trombata",
                    "trombatona",
                    "vaccamadonna",
                    "vaffanculo",
                    "zinne",
                    "zoccola"
                };
                    // A new generator is created on every Init, so a language change also switches
                    // the language of the system predictions.
                    _generator = new TextPredictionGenerator(language);

                _generator.InputScope = Windows.UI.Text.Core.CoreTextInputScope.Default;

                // Per-user folder Profiles/<user ID> under the app folder, where that user's own
                // copy of the prediction database lives.
                var dirPath = Path.Combine(AppViewModel.Folder, "Profiles", currentState.CurrentUser.ID);

                var (dbInUserDirectory, dbInProfile) = GetFullPredictionDBPath(selectedLanguage, dirPath);

                // The user's own database is preferred. If it is missing, the shared template
                // under Profiles is copied into the user folder, so later statistic updates go to
                // the user's file rather than the template.
                if (File.Exists(dbInUserDirectory))
                {
                    TextPredictionDbContext = new PredictionDbContext(dbInUserDirectory);
                }
                else
                {
                    var dbInProfilesDirectory = Path.Combine(AppViewModel.Folder, "Profiles", dbInProfile);

                    if (File.Exists(dbInProfilesDirectory))
                    {
                        File.Copy(dbInProfilesDirectory, dbInUserDirectory);
                        TextPredictionDbContext = new PredictionDbContext(dbInUserDirectory);
                    }
                    else
                    {
                        // When neither file exists, TextPredictionDbContext keeps its earlier
                        // value (null on a first Init), and a translated alert is shown. Later
                        // database calls depend on the context, so they will not work until a
                        // dictionary is present.
                        var translateConverter = (Xamarin.Forms.Application.Current.Resources["TranslateConverter"] as Helpers.TranslateConverter);

                        var errorString = translateConverter.Convert("Error", null, null, null).ToString();

                        var noDictionaryPresentString = translateConverter.Convert("NoDictionaryPresent", null, null, null).ToString();

                        var okString = translateConverter.Convert("Ok", null, null, null).ToString();

                        await Matrix.MainPage.DisplayAlert(
                        errorString,
                        noDictionaryPresentString,
                        okString);
                    }
                }
            }
        }

        /// <summary>
        /// Only a change of prediction language triggers a full rebuild through Init. Other setting
        /// changes are ignored here.
        /// </summary>
        private void UserSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(UserSettings.UserPredictionLanguage))
			{
				Init();
			}
		}


		/// <summary>
		/// Gets the selected language.
		/// </summary>
		/// <returns>The selected language.</returns>
		public Language GetSelectedLanguage()
		{
			// Falls back to English when no settings object is loaded yet.
			if (UserSettings != null)
			{
				return UserSettings.UserPredictionLanguage;
			}
			else
			{
				return Language.English;
			}
		}


		/// <summary>
		/// Gets the full prediction database path.
		/// </summary>
		/// <param name="language">The language.</param>
		/// <param name="predictionDBDirectory">The prediction database directory.</param>
		/// <returns>Prediction database path in user directory, prediction database name in profiles directory.</returns>
		public (string, string) GetFullPredictionDBPath(Language language, string predictionDBDirectory)
		{
			// Both values stay empty for a language without a case below. Init then finds no file
			// at the empty path, and the Profiles folder path it builds is a directory, so
			// File.Exists returns false and the missing-dictionary alert is shown.
			var dbInDirectory = string.Empty;

			var relativeDBNameInProfiles = string.Empty;

			// Example: Deutsch with directory X/Profiles/42 returns
			// ("X/Profiles/42/Dictionary_DEU.db", "Dictionary_DEU.db"). The second value is only a
			// file name, which Init combines with the shared Profiles folder.
			switch (language)
			{
				case Language.Italiano:
					relativeDBNameInProfiles = "Dictionary_ITA.db";
					dbInDirectory = Path.Combine(predictionDBDirectory, relativeDBNameInProfiles);

					break;
				case Language.English:
					relativeDBNameInProfiles = "Dictionary_ENU.db";
					dbInDirectory = Path.Combine(predictionDBDirectory, relativeDBNameInProfiles);

					break;
				case Language.Français:
					relativeDBNameInProfiles = "Dictionary_FRA.db";
					dbInDirectory = Path.Combine(predictionDBDirectory, relativeDBNameInProfiles);

					break;
				case Language.Deutsch:
					relativeDBNameInProfiles = "Dictionary_DEU.db";
					dbInDirectory = Path.Combine(predictionDBDirectory, relativeDBNameInProfiles);

					break;
				case Language.Español:
					relativeDBNameInProfiles = "Dictionary_ESN.db";
					dbInDirectory = Path.Combine(predictionDBDirectory, relativeDBNameInProfiles);

					break;

				case Language.Русский:
					relativeDBNameInProfiles = "Dictionary_RUS.db";
					dbInDirectory = Path.Combine(predictionDBDirectory, relativeDBNameInProfiles);

					break;
				default:
					break;
			}

			return (dbInDirectory, relativeDBNameInProfiles);
		}


		/// <summary>
		/// Gets the language.
		/// </summary>
		/// <param name="language">The language.</param>
		/// <returns>Language. The language.</returns>
		public Language GetLanguage(string language)
		{
			// Italiano is the result for null or any unrecognised name, because no case matches
			// and the initial value is returned.
			var lang = Language.Italiano;
			switch (language)
			{
				case "Italiano":
					lang = Language.Italiano;
					break;
				case "English":
					lang = Language.English;
					break;
				case "Deutsch":
					lang = Language.Deutsch;
					break;
				case "Français":
					lang = Language.Français;
					break;
				case "Español":
					lang = Language.Español;
					break;
				case "Русский":
					lang = Language.Русский;
					break;
			}

			return lang;
		}
		/// <summary>
		/// Checks the presence of the word.
		/// </summary>
		/// <param name="inputString">The input string.</param>
		/// <returns>Bool.</returns>
		public bool CheckWordPresence(string inputString)
		{
			// Returns true when the word appears in its letter table (compared case-sensitively)
			// or in the user's aliases. Any exception yields false and raises an alert.
			bool isPresent = false;
			try
			{
				if (string.IsNullOrWhiteSpace(inputString))
				{
					return isPresent;
				}

				var foundTable = CheckWord(inputString);

				if (!foundTable.Keys.First())
				{
					return isPresent;
				}

				// Builds the table property name from CheckWord's key. For example, "casa" gives
				// "C" and "CWords", and "3d" gives "_3" and "_3Words". The name is then looked up
				// by reflection on the context type.
				string tableName = foundTable.Values.First().ToUpper() + "Words";

				PropertyInfo property = TextPredictionDbContext.GetType().GetProperty(tableName);

				if (property == null)
				{
					return isPresent;
				}

				// ToList loads the whole letter table before filtering, so the match runs in
				// memory with ordinal, case-sensitive equality.
				var table = ((IEnumerable<ILetterTable>)property.GetValue(TextPredictionDbContext)).ToList().Where(w => w.Word.Equals(inputString));

				var aliasRow = UserSettings.UserAliases.FirstOrDefault(w => w.Word == inputString);

				isPresent = !string.IsNullOrEmpty(table.FirstOrDefault()?.Word) || !string.IsNullOrEmpty(aliasRow?.Word);
			}
			catch (Exception)
			{
				isPresent = false;
				Matrix.MainPage.DisplayAlert("Error", "Dictionary file is missing", "Ok");
			}

			return isPresent;
		}


		/// <summary>
		/// Gets the row in the DB
		/// </summary>
		/// <param name="word">The word.</param>
		/// <returns>Row of logged table</returns>
		public ILetterTable GetRow(string word)
		{
			// Resolves the table the same way as CheckWordPresence, but matches the word
			// case-insensitively by lowercasing both sides, and returns the first matching row or
			// null.
			if (string.IsNullOrWhiteSpace(word))
			{
				return null;
			}

			var foundTable = CheckWord(word);

			if (!foundTable.Keys.First())
			{
				return null;
			}

			string tableName = foundTable.Values.First().ToUpper() + "Words";

			PropertyInfo property = TextPredictionDbContext.GetType().GetProperty(tableName);

			if (property == null)
			{
				return null;
			}

			var table = ((IEnumerable<ILetterTable>)property.GetValue(TextPredictionDbContext));

			return table.FirstOrDefault(w => w.Word.ToLower().Equals(word.ToLower()));
		}

		/// <summary>
		/// Gets the aliases.
		/// </summary>
		/// <returns></returns>
		public ObservableCollection<ILetterTable> GetAliases()
		{
			// Reads the alias table through the context property named ___Aliases and wraps its
			// rows in an observable collection for binding.
			string tableName = "___Aliases";
			PropertyInfo property = TextPredictionDbContext.GetType().GetProperty(tableName);
			var collection = ((IEnumerable<ILetterTable >) property.GetValue(TextPredictionDbContext)).ToObservableCollection() ;

			return collection;
		}

		/// <summary>
		/// Checks the word.
		/// </summary>
		/// <param name="word">The word.</param>
		public Dictionary<bool, string> CheckWord(string word)
		{
			// Returns null for null or whitespace input. Otherwise it returns a single-entry
			// dictionary whose key tells whether the first character is usable and whose value is
			// the table prefix.
			var isValid = false;

			Dictionary<bool, string> result = null;

			try
			{
				if (!string.IsNullOrWhiteSpace(word))
				{
					var firstChar = word.ElementAt(0);

					string firstCharString = firstChar.ToString();

					result = new Dictionary<bool, string>();

					// Only the first character is tested against these one-character patterns. A
					// letter from the ASCII or listed accented Latin sets gives (true, upper-cased
					// letter). An ASCII digit gives (true, "_" + digit). Anything else, such as
					// punctuation or a letter from another script, gives (false, "notValid").
					Regex regexWord = new Regex("^[a-zA-ZàâäôöéèëêïîçùûüÿæœÀÂÄÔÖÉÈËÊÏÎŸÇÙÛÜÆŒ]+$");
					Regex regexNumber = new Regex("^[0-9]+$");

					Match matchWord = regexWord.Match(firstCharString);
					Match matchNumber = regexNumber.Match(firstCharString);

                    result.Clear();

                    if (!matchWord.Success && !matchNumber.Success)
                    {
                        result.Add(isValid, "notValid");
                    }

                    // The letter and digit sets do not overlap, so exactly one Add runs and the
                    // dictionary never holds both keys.
                    if (matchWord.Success)
                    {
                        isValid = matchWord.Success;
                        result.Add(isValid, firstCharString.ToUpper());
                    }
                    else
                    {
                        if (matchNumber.Success)
                        {
                            isValid = matchNumber.Success;
                            result.Add(isValid, "_" + firstCharString);
                        }
                    }


                }
			}
			catch (Exception)
			{
			}

			return result;
		}

		/// <summary>
		/// Randoms the string.
		/// </summary>
		/// <param name="length">The length.</param>
		/// <returns>String. The random string of that length.</returns>
		public static string RandomString(int length)
		{
			// Example: length 3 draws three independent letters from a to z using the shared
			// _random. Length 0 gives an empty string, and a negative length makes
			// Enumerable.Repeat throw.
			const string chars = "abcdefghijklmnopqrstuvwxyz";

			return new string(Enumerable.Repeat(chars, length)
			  .Select(s => s[_random.Next(s.Length)]).ToArray());
		}

		/// <summary>
		/// Splits text into words, keeping apostrophe-joined parts together. For example, "l'uomo
		/// va" gives ["l'uomo", "va"], while spaces and punctuation separate words. Null gives an
		/// empty list.
		/// </summary>
		public List<string> GetWordsList(string text)
		{
			if (text is null)
			{
				return new List<string>();
			}

			var wordsList = Regex.Matches(text, "(?:\\w+('\\w+)?)+").Cast<Match>().Select(match => match.Value).ToList();

			return wordsList;
		}

		/// <summary>
		/// Auto completes on value changed.
		/// </summary>
		/// <param name="wordsList">The words from editor.</param>
		/// <param name="nextWordsPrediction">if set to <c>true</c> [next words prediction].</param>
		public async Task AutoCompleteOnValueChangedAsync(List<string> wordsList, bool nextWordsPrediction)
		{
			// Nothing is computed when there are no cells to show results in.
			if (PredictionCellsVMInPlayer is null || !PredictionCellsVMInPlayer.Any())
			{
				return;
			}

			// Cancelling and then replacing the source aborts any prediction still running from an
			// earlier call. The OperationCanceledException that call then throws is swallowed by
			// the catch below.
			if (_cancellationTokenSource != null)
			{
				_cancellationTokenSource.Cancel();
				_cancellationTokenSource = new CancellationTokenSource();
			}

			var cancellationToken = _cancellationTokenSource.Token;

			try
			{
				// A typed word that is a listed word, in any case, is dropped.
				wordsList = FilterProhibitedWords(wordsList);

				//here we reset the suggestion list
				ResetCurrentNextWordList();

				// With no words left and next-word mode on, the most used words fill the cells.
				// With no words in current-word mode, HandleCurrentWordPredictionAsync returns
				// early and the cells keep their old contents.
				if (wordsList.Count == 0 && nextWordsPrediction)
				{
					MostUsedPredictionSuggestion();
					return;
				}

				//if nextWordsPrediction we call HandleNextWordsPredictionAsync
				if (nextWordsPrediction)
				{
					await HandleNextWordsPredictionAsync(wordsList, cancellationToken);
				}
				//else we call HandleCurrentWordPredictionAsync
				else
				{
					await HandleCurrentWordPredictionAsync(wordsList, cancellationToken);
				}

			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				await Matrix.App.LogExceptionAsync(ex);
			}
		}

		private List<string> FilterProhibitedWords(List<string> wordsList)
		{
			// Exact match, ignoring case: the list spells out each form, so a harmless word that
			// merely begins with a listed one is kept.
			return wordsList.Where(word => !ProhibitedWords.Any(listed => word.Equals(listed, StringComparison.OrdinalIgnoreCase))).ToList();
		}

		private void ResetCurrentNextWordList()
		{
			CurrentNextWordList.Clear();
		}

		/// <summary>
		/// Asks for three candidates per cell, so 4 cells request 12. The generator's candidates
		/// are reordered by database usage statistics and filtered. If fewer than 12 remain, most
		/// used words are appended, duplicates are removed keeping first positions, and the list is
		/// cut to 12.
		/// </summary>
		private async Task HandleNextWordsPredictionAsync(List<string> wordsList, CancellationToken cancellationToken)
		{
			var wordsQuantity = (uint)(PredictionCellsVMInPlayer.Count * 3);

			var mergedCandidateList = new List<string>();

			if (wordsList.Count > 0)
			{
				var results = await _generator.GetNextWordCandidatesAsync(wordsQuantity, wordsList);

				// Checked right after the awaited generator call, so a newer keystroke stops this
				// pass before it writes to CurrentNextWordList or the cells.
				cancellationToken.ThrowIfCancellationRequested();

				var dBOrderedResults = results.ToList();

				dBOrderedResults = TextPredictionDbContext.GetOrderedWordsBasedOnDBStats(dBOrderedResults);

				dBOrderedResults = FilterProhibitedWords(dBOrderedResults);

				mergedCandidateList.AddRange(dBOrderedResults);
			}

			if (mergedCandidateList.Count < wordsQuantity)
			{
				var mostUsedWords = getMostUsedWords((int)wordsQuantity);

				mergedCandidateList.AddRange(mostUsedWords);

				mergedCandidateList = mergedCandidateList.Distinct().ToList();
			}

			CurrentNextWordList = mergedCandidateList.Take((int)wordsQuantity).ToList();
			SplitToCellsListString(CurrentNextWordList, true);
		}

		/// <summary>
		/// Builds the suggestions for the word being typed, in this order: the typed word itself if
		/// the database lacks it, then the user's alias, then an interleaving of corrections and
		/// predictions. The result is deduplicated and dealt to the cells.
		/// </summary>
		private async Task HandleCurrentWordPredictionAsync(List<string> wordsList, CancellationToken cancellationToken)
		{
			// Example: 7 cells give ceil(7 / 5.0) = 2 correction slots and 7 - 2 = 5 prediction
			// slots per round of CombineLists. 5 cells give 1 and 4.
			var itemsPerCell = (uint)Math.Ceiling(PredictionCellsVMInPlayer.Count / 5.0);

			//1.1 calculates how many items should be limited to those already found in the user dictionary
			var foundItemsLimitForCell = (int)(PredictionCellsVMInPlayer.Count - itemsPerCell);

			//1.2 if is there only one predictionCell
			if (PredictionCellsVMInPlayer.Count == 1)
			{
				//we take only the words already found in the dictionary
				itemsPerCell = 0;
				foundItemsLimitForCell = 1;

			}
			//1.3 Takes all words except the last one
			var previousWords = wordsList.Take(wordsList.Count - 1).ToList();
			//1.4 Takes the current word
			var currentWord = wordsList.LastOrDefault();

			//1.5 without a current word or its table there is nothing to suggest
			if (currentWord == null)
			{
				return;
			}

			// When no table matches the word, the pass ends with CurrentNextWordList already
			// cleared but the cells unchanged.
			var table = TextPredictionDbContext.GetTableFromWord(currentWord);

			if (table == null)
			{
				return;
			}

			if (PredictionCellsVMInPlayer.Count > 1)
			{
				// With more than one cell, a word the database does not yet hold is offered first,
				// in the formatted form the context returns, so the user can still choose it. A
				// single cell skips this and shows only predictions.
				var (isWordPresentInDB, formattedWord) = TextPredictionDbContext.IsWordPresentInDB(currentWord, table);
				if (!isWordPresentInDB)
				{
					CurrentNextWordList.Add(formattedWord);
				}
			}

			AddPreferredWords(currentWord);

			var predictedWords = await GetPredictedWordsAsync(currentWord, previousWords, table, cancellationToken);

			// Spelling and correction suggestions exclude anything already in predictedWords, so
			// the two lists passed to CombineLists do not overlap.
			var combinedWords = await GetCombinedWordsAsync(currentWord, previousWords, predictedWords);

			cancellationToken.ThrowIfCancellationRequested();

			combinedWords = TextPredictionDbContext.GetOrderedWordsBasedOnDBStats(combinedWords);

			// Correction candidates, now ordered by usage statistics, are interleaved with the
			// predictions, itemsPerCell from the first and foundItemsLimitForCell from the second
			// per round.
			combinedWords = CombineLists(combinedWords, predictedWords, (int)itemsPerCell, foundItemsLimitForCell);

			AddFilteredWordsToCurrentList(combinedWords, currentWord);

			// Distinct keeps the first occurrence, so the typed word and alias added earlier stay
			// at the front.
			CurrentNextWordList = CurrentNextWordList.Distinct().ToList();
			SplitToCellsListString(CurrentNextWordList, false);
		}

		/// <summary>
		/// Matches the typed word to an alias row case-insensitively and adds the row's Alias, or
		/// its Word when the alias is empty, unless the list already contains it.
		/// </summary>
		private void AddPreferredWords(string currentWord)
		{
			var aliasRow = UserSettings.UserAliases.FirstOrDefault(w => w.Word.ToLower() == currentWord.ToLower());

			if (aliasRow != null)
			{
				var preferredWord = !string.IsNullOrEmpty(aliasRow.Alias) ? aliasRow.Alias : aliasRow.Word;

				if (!string.IsNullOrEmpty(preferredWord) && !CurrentNextWordList.Contains(preferredWord))
				{
					CurrentNextWordList.Add(preferredWord);
				}
			}
		}

		/// <summary>
		/// Requests 30 generator predictions and removes the exact typed word. The rest are
		/// reordered by the statistics in the given table. If fewer than 20 remain, up to 20
		/// database matches are appended, skipping duplicates and the typed word.
		/// </summary>
		private async Task<List<string>> GetPredictedWordsAsync(string currentWord, List<string> previousWords, IQueryable<ILetterTable> table, CancellationToken cancellationToken)
		{
			var results = await _generator.GetCandidatesAsync(currentWord, 30, TextPredictionOptions.Predictions, previousWords);

			var filteredPredictions = results.Except(new[] { currentWord }).ToList();

			filteredPredictions = TextPredictionDbContext.GetOrderedWordsBasedOnDBStats(filteredPredictions, table);

			if (filteredPredictions.Count < 20)
			{
				var wordsFromDb = await TextPredictionDbContext.RetrieveWordsFromDbAsync(currentWord, table, 20, cancellationToken);

				foreach (var word in wordsFromDb)
				{
					if (word.Word != currentWord && !filteredPredictions.Contains(word.Word))
					{
						filteredPredictions.Add(word.Word);
					}
				}
			}

			cancellationToken.ThrowIfCancellationRequested();

			return filteredPredictions;
		}

		/// <summary>
		/// For each Hunspell suggestion at position i, adds that suggestion, then asks the
		/// generator for i + 1 corrections and takes the one at index i. This alternates the two
		/// sources but costs one generator call per suggestion. With no Hunspell suggestions, no
		/// generator corrections are gathered either.
		/// </summary>
		private async Task<List<string>> GetCombinedWordsAsync(string currentWord, List<string> previousWords, List<string> predictedWords)
		{
			var results = hunspellWordList.Suggest(currentWord);
			var mergedCandidateList = new List<string>();

			for (var i = 0; i < results.Count(); i++)
			{
				var item = results.ElementAt(i);

				if (item != currentWord && !mergedCandidateList.Contains(item) && !predictedWords.Contains(item))
				{
					mergedCandidateList.Add(item);
				}


				var items = await _generator.GetCandidatesAsync(currentWord, (uint)(i + 1), TextPredictionOptions.Corrections, previousWords);


				// The generator may return fewer than i + 1 items, so the index is used only when
				// it exists.
				if (i + 1 <= items.Count())
				{
					item = items.ElementAt(i);

					if (item != currentWord && !mergedCandidateList.Contains(item) && !predictedWords.Contains(item))
					{
						mergedCandidateList.Add(item);
					}
				}
			}
			return mergedCandidateList;
		}

		/// <summary>
		/// Drops prohibited candidates and any whose lowercase form equals the typed word as given.
		/// The order of the rest is kept.
		/// </summary>
		private void AddFilteredWordsToCurrentList(List<string> words, string currentWord)
		{
			foreach (var word in FilterProhibitedWords(words))
			{
				if (word.ToLower() != currentWord)
				{
					CurrentNextWordList.Add(word);
				}
			}
		}

		/// <summary>
		/// Alternates blocks of howManyList1 items from list1 and howManyList2 items from list2
		/// until both are used up. Example: [a, b, c] and [x, y, z, w, v, u] with 2 and 5 give a,
		/// b, x, y, z, w, v, c, u. A list whose count is 0 or less contributes nothing, and if both
		/// counts are 0 the result is empty.
		/// </summary>
		private List<string> CombineLists(List<string> list1, List<string> list2, int howManyList1, int howManyList2)
		{
			var combinedList = new List<string>();
			var i = 0;
			var j = 0;

			while (i < list1.Count && howManyList1 > 0 || j < list2.Count && howManyList2 > 0)
			{
				for (var k = 0; k < howManyList1 && i < list1.Count; i++, k++)
				{
					combinedList.Add(list1[i]);
				}
				for (var k = 0; k < howManyList2 && j < list2.Count; j++, k++)
				{
					combinedList.Add(list2[j]);
				}
			}
			return combinedList;
		}

		/// <summary>
		/// Calls these procedures
		/// 1. getMostUsedWords
		/// 2. SplitToCellsListString
		/// </summary>
		public void MostUsedPredictionSuggestion()
		{
			if (PredictionCellsVMInPlayer is null)
			{
				return;
			}

			// Three words per cell, the same amount the next-word path requests.
			var limitForMostUsedWords = PredictionCellsVMInPlayer.Count * 3;

			try
			{
				CurrentNextWordList.Clear();

				var sortedUseWords = getMostUsedWords(limitForMostUsedWords);

				CurrentNextWordList = sortedUseWords.Distinct().ToList();

				// When the database gives no words, the cells are not refreshed and keep what they
				// showed before.
				if (CurrentNextWordList != null && CurrentNextWordList.Any())
				{
					SplitToCellsListString(CurrentNextWordList, true);
				}

			}
			catch (Exception)
			{
				// Any failure while reading the most used words is reported as a missing
				// dictionary. The alert is posted to the UI thread because this method can run
				// from asynchronous prediction code.
				var translateConverter = Xamarin.Forms.Application.Current.Resources["TranslateConverter"] as
					 Helpers.TranslateConverter;

				var errorString = translateConverter.Convert("Error", null, null, null).ToString();

				var noDictionaryPresentString = translateConverter.Convert("NoDictionaryPresent", null, null, null).ToString();

				var okString = translateConverter.Convert("Ok", null, null, null).ToString();

				Device.BeginInvokeOnMainThread(async () => await Matrix.MainPage.DisplayAlert(
				   errorString,
				   noDictionaryPresentString,
				   okString));
			}
		}

		/// <summary>
		/// Gets the most used words.
		/// </summary>
		/// <param name="howMany">How many words we need.</param>
		/// <returns>The list of the words, ordered by the most used ones</returns>
		private List<string> getMostUsedWords(int howMany)
		{
			// Reads the MostUsedWords table by reflection and returns up to howMany words by
			// descending UseStats. Any missing context, property or table gives an empty list, and
			// rows with a null word are skipped, so the result can be shorter than requested.
			var wordsList = new List<string>();

			if (TextPredictionDbContext == null)
			{
				return wordsList;
			}

			string tableName = "MostUsedWords";

			PropertyInfo property = TextPredictionDbContext.GetType().GetProperty(tableName);

			if (property == null)
			{
				return wordsList;
			}

			var table = property.GetValue(TextPredictionDbContext) as IEnumerable<ILetterTable>;

			if (table == null)
			{
				return wordsList;
			}

			var orderedWords = table.OrderByDescending(w => w.UseStats).Take(howMany).ToList();

			if (orderedWords == null || !orderedWords.Any())
			{
				return wordsList;
			}

			foreach (var word in orderedWords)
			{
				if (word == null || word.Word == null)
				{
					continue;
				}
				wordsList.Add(word.Word);
			}

			return wordsList;
		}

		/// <summary>
		/// Splits to cells.
		/// </summary>
		/// <param name="listOfSuggestableWords">The words list.</param>
		/// <param name="isNextWordPrediction">if set to <c>true</c> the words are next word predictions.</param>
		public void SplitToCellsListString(List<string> listOfSuggestableWords, bool isNextWordPrediction)
		{
			// Deals the words to the cells round-robin, so word i goes to cell i mod cell count.
			// Example: 3 cells and 7 words give cell 0 words 0, 3 and 6, cell 1 words 1 and 4, and
			// cell 2 words 2 and 5.
			if (PredictionCellsVMInPlayer.Count == 0)
			{
				return;
			}

			//index calculated to avoid overflow in input different number of suggestions each time 
			int index = PredictionCellsVMInPlayer.Count - listOfSuggestableWords.Count;

			//global cycle needed to add exactly the number of empty strings 
			//to fill the remaing prediction cell
			for (int i = 0; i < index; i++)
			{
				//the length of the list of suggestions 
				//must to be equal to the number of the prediction cells
				//if there are 7 prediction cell one of them will be empty
				//suggestions will have 6 element
				//so we need to add 7 -6 = 1 empty string in the suggestion list
				listOfSuggestableWords.Add("");
			}

			//split list of string suggestions from the dictionaries to cell components
			for (int j = 0; j < PredictionCellsVMInPlayer?.Count; j++)
			{
				// Each cell's list is rebuilt from scratch. Each cell then shows the entry at
				// index 0, which is an empty padding string when there were fewer words than
				// cells.
				PredictionCellsVMInPlayer[j].CurrentWordsList.Clear();

				for (int i = j; i < listOfSuggestableWords.Count; i += PredictionCellsVMInPlayer.Count)
				{
					PredictionCellsVMInPlayer[j].CurrentWordsList.Add(listOfSuggestableWords[i]);
				}

				PredictionCellsVMInPlayer[j].SetCurrentWordFromIndex(0, isNextWordPrediction);
			}
		}

		/// <summary>
		/// Updates the tables with most used word.
		/// </summary>
		/// <param name="word">The word.</param>
		public async Task UpdateTablesWithMostUsedWord(string word)
		{
			// Empty input and a single space are ignored. Any other word has its usage statistics
			// raised, which feeds the ordering that GetOrderedWordsBasedOnDBStats and
			// getMostUsedWords rely on.
			if (!string.IsNullOrEmpty(word) && word != " ")
			{
				await TextPredictionDbContext.IncreaseUseStats(word, TextPredictionDbContext);
			}
		}

		public void Dispose()
		{
			try
			{
				// Closes the database connection both through the raw connection and through the
				// EF Core facade before disposing the context, so the database file is released.
				if (TextPredictionDbContext != null)
				{
					TextPredictionDbContext.Database.GetDbConnection().Close();
					TextPredictionDbContext.Database.CloseConnection();
					TextPredictionDbContext.Dispose();

					GC.SuppressFinalize(TextPredictionDbContext);
				}

				if (UserSettings != null)
				{
					UserSettings.PropertyChanged -= UserSettings_PropertyChanged;
				}

				// A full collection and a wait for finalizers run after disposal. Any exception
				// during this teardown only goes to debug output.
				GC.SuppressFinalize(this);
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLine("ERROR " + e.Message);
			}
		}

		public void ShowVerbSuggestions(string text, int cursorPosition, List<string> pronouns, List<string> tenses, GrammarGender gender)
		{
			// The grammar service is stateful. Each persona and tense must be set before
			// ReConjugateLatestVerbOnField, which works on the verb nearest cursorPosition in
			// text.
			var grammarService = Matrix.App.Container.Resolve<IGrammarServiceAAC>();

			var responsesList = new List<string>();

			string reconjugatedVerb = default;

			// Tenses form the outer loop. Example: 2 tenses and 3 pronouns give 6 entries, all
			// pronouns for the first tense followed by all pronouns for the second, and these are
			// then dealt across the cells round-robin.
			foreach (var tense in tenses)
			{
				foreach (var pronoun in pronouns)
				{
					grammarService.SetPersona(grammarService.StringToPersona(pronoun), true, gender, true);
					grammarService.SetMoodAndTense(MoodAndTense.FromString(tense), true, true);
					responsesList.Add(grammarService.ReConjugateLatestVerbOnField(text, cursorPosition, out reconjugatedVerb));
				}
			}

			var responses = responsesList?.ToList() ?? new List<string>();

			if (responses.Any() && PredictionCellsVMInPlayer != null && PredictionCellsVMInPlayer.Any())
			{
				CurrentNextWordList = responses;
				SplitToCellsListString(CurrentNextWordList, false);
			}
		}

		/// <summary>
		/// Shared random source for RandomString.
		/// </summary>
		private static Random _random = new Random();


	}
}
