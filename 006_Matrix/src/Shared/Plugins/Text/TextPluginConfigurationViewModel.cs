/*
 * View model behind the Text plugin's editor popup, editing the TextConfiguration held in
 * CurrentValue. ShowPluginEditor loads the configuration through SetConfiguration, then calls Init
 * to rebuild the commands and fill the tense, case, persona and gender pick lists from the grammar
 * service, then opens the popup. The commands write the user's choice into CurrentValue or into
 * the calling cell's PluginTags string, a run of hyphen-wrapped tags such as "-Foo--Bar-", and
 * then call SendConfiguration. TextColor and CurrentValue.TextColor are kept in step in both
 * directions through the OnPropertyChanged override.
 */
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Interfaces.AAC;
using Matrix.Shared.Extensions;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Cell = Matrix.Shared.Models.Cell;
using Command = Xamarin.Forms.Command;

namespace Matrix.Shared.Plugins.Text
{
    public class TextPluginConfigurationViewModel : VMPluginConfiguration<TextConfiguration>
    {
        public Command SetCustomTextCommand { get; set; }
        public Command SetShiftCommand { get; set; }
        public Command SetPersonCommand { get; set; }
        public Command SetDynamicVerbCommand { get; set; }
        public Command SetDynamicNounCommand { get; set; }

        private StructureViewModel _textStructureViewModel;
        public StructureViewModel TextStructureViewModel
        {
            get { return _textStructureViewModel; }
            set
            {
                if (_textStructureViewModel != value)
                {
                    var old = _textStructureViewModel;
                    _textStructureViewModel = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one has no equality check, so every assignment raises a
        /// notification, even with an unchanged value.
        /// </summary>
        private string _globalText;
        public string GlobalText
        {
            get
            {
                return _globalText;
            }
            set
            {
                var old = _globalText;
                _globalText = value;
                OnPropertyChanged(old);
            }
        }


        /// <summary>
        /// Starts as black until a loaded configuration supplies a non-blank colour string.
        /// </summary>
        private Color _textColor = Color.Black;
        public Color TextColor
        {
            get { return _textColor; }
            set
            {
                Color old = _textColor;
                if (old == value)
                    return;
                _textColor = value;
                OnPropertyChanged(old);
                // The colour is written back into the configuration as a hex string after
                // notifying; the equality check above ends the round trip with the
                // OnPropertyChanged override once the value settles.
                CurrentValue.TextColor = value.ToHex();
            }
        }

        private ObservableCollection<string> avaiableVerbalTenses;
        public ObservableCollection<string> AvaiableVerbalTenses
        {
            get
            {
                return avaiableVerbalTenses;
            }
            set
            {
                // Reference comparison: a new collection with the same items still counts as a
                // change and raises a notification.
                var current = avaiableVerbalTenses;
                if (current == value)
                {
                    return;
                }
                avaiableVerbalTenses = value;
                OnPropertyChanged(current);
            }
        }

        private ObservableCollection<string> avaiableVerbalCases;
        public ObservableCollection<string> AvaiableVerbalCases
        {
            get
            {
                return avaiableVerbalCases;
            }
            set
            {
                var current = avaiableVerbalCases;
                if (current == value)
                {
                    return;
                }
                avaiableVerbalCases = value;
                OnPropertyChanged(current);
            }
        }

        private ObservableCollection<string> avaiablePersonas;
        public ObservableCollection<string> AvaiablePersonas
        {
            get
            {
                return avaiablePersonas;
            }
            set
            {
                var current = avaiablePersonas;
                if (current == value)
                {
                    return;
                }
                avaiablePersonas = value;
                OnPropertyChanged(current);
            }
        }

        private ObservableCollection<GrammarGender> avaiableGrammarGenders;
        public ObservableCollection<GrammarGender> AvaiableGrammarGenders
        {
            get
            {
                return avaiableGrammarGenders;
            }
            set
            {
                var current = avaiableGrammarGenders;
                if (current == value)
                {
                    return;
                }
                avaiableGrammarGenders = value;
                OnPropertyChanged(current);
            }
        }

        /// <summary>
        /// Plain auto-property without notification; each Init replaces it with a new list of 26
        /// names.
        /// </summary>
        public List<string> CommandTypes { get; set; }

        public TextPluginConfigurationViewModel(INavigationService navigationService, IConfigurationService configurationService)
            : base(navigationService, configurationService)
        {
        }

        /// <summary>
        /// ShowPluginEditor calls this on every opening, so commands and lists are recreated each
        /// time; base.Init runs last, after this class's members are set.
        /// </summary>
        public override void Init()
        {
            CommandTypes = new List<string> {
                "New", "Open", "Save", "Print", "Copy", "Paste", "Cut",
                "Bold", "Italic", "Underline", "AlignLeft", "AlignCenter",
                "AlignRight", "FontSizeUp", "FontSizeDown", "FontColor", "InsertTable",
                "DeleteTable", "InsertRow", "DeleteRow", "InsertColumn", "DeleteColumn",
                "Undo", "Redo", "InsertPicture", "SelectAll"
            };
            SetShiftCommand = new Command(SetShift);
            // The command parameter is cast with as, so a parameter that is not a string arrives
            // as null.
            SetCustomTextCommand = new Command(textToPush => SetCustomText(textToPush as string));
            SetPersonCommand = new Command(SetPerson);
            SetDynamicVerbCommand = new Command(textToPush => SetDynamicVerb(textToPush as string));
            SetDynamicNounCommand = new Command(textToPush => SetDynamicNoun(textToPush as string));

            // The grammar service is resolved from the container separately for each of the four
            // lists.
            AvaiableVerbalTenses = App.Container.Resolve<IGrammarServiceAAC>().GetAvaiableMoodAndTenses().ToObservableCollection();
            AvaiableVerbalCases = App.Container.Resolve<IGrammarServiceAAC>().GetAvaiableCases().ToObservableCollection();
            AvaiablePersonas = App.Container.Resolve<IGrammarServiceAAC>().GetAvaiablePersonas().ToObservableCollection();
            AvaiableGrammarGenders = App.Container.Resolve<IGrammarServiceAAC>().GetAvaiableGrammarGenders().ToObservableCollection();
            base.Init();
        }

        /// <summary>
        /// The base notification runs first. Then, only when CurrentValue itself is replaced and
        /// carries a non-blank colour string, TextColor is loaded from it. Example: a configuration
        /// with TextColor "#FF0000" sets TextColor to red, and that setter writes the colour back
        /// through ToHex.
        /// </summary>
        public override void OnPropertyChanged(object oldValue, [CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(oldValue, propertyName);
            if (propertyName == nameof(CurrentValue) && CurrentValue != null && !string.IsNullOrWhiteSpace(CurrentValue.TextColor))
            {
                TextColor = Color.FromHex(CurrentValue.TextColor);
            }
        }

        public override async Task ShowPluginEditor(ExecutionPlugin executionPlugin, PluginWorkItem pluginWorkItem, object callingEntity, Func<Task> actionInSetConfiguration = null, Configuration conf = null)
        {
            // A null result from SetConfiguration stops here, before Init or navigation.
            if (await SetConfiguration(executionPlugin, pluginWorkItem, callingEntity, actionInSetConfiguration, conf) == null)
                return;
            // Default view type name, used unless the work item supplies a non-blank
            // NavigationTarget.
            string configType = "Matrix.View.Plugins.Text.TextEditorView";
            if (!string.IsNullOrWhiteSpace(pluginWorkItem?.NavigationTarget))
            {
                configType = pluginWorkItem.NavigationTarget;
            }
            Init();
            // Passes this instance to the popup, so the view works against the configuration just
            // loaded.
            await NavigationService.ShowRGPopupAsync(configType, this);
        }

        void SetCustomText(string textToPush)
        {
            // With no configuration loaded the text is dropped, but SendConfiguration still runs.
            if(CurrentValue != null)
            {
                CurrentValue.TextToPush = textToPush;
            }

            SendConfiguration();
        }

        void SetPerson()
        {
            SendConfiguration();
        }

        void SetShift()
        {
            if (CurrentValue == null)
            {
                return;
            }

            // For a Grid caller the tag steps are skipped and only the configuration is sent.
            if (CurrentValue.CallingEntity == "Grid")
            {
                SendConfiguration();
                return;
            }

            // Work item tags are added to the calling cell before the highlight tag is set or
            // cleared. CallingEntity is cast with as, so a caller that is not a Cell passes null.
            if (!string.IsNullOrWhiteSpace(CurrentValue.PluginWorkItemData?.Tags))
            {
                AddCellPluginTags((CallingEntity as Cell), CurrentValue.PluginWorkItemData.Tags);
            }

            ManageShiftHighlightCellTag((CallingEntity as Cell), CurrentValue.HighlightCell);

            SendConfiguration();
        }

        /// <summary>
        /// Adds the shift highlight tag when highlightCell is true and removes it otherwise, so on
        /// each call the cell's tags follow the HighlightCell flag.
        /// </summary>
        void ManageShiftHighlightCellTag(Cell cell, bool highlightCell)
        {
            string settingTag = "-Writing_Shift_Highlight-";

            if(highlightCell)
            {
                AddCellPluginTags(cell, settingTag);
            }
            else
            {
                RemoveCellPluginTags(cell, settingTag);
            }
        }

        void SetDynamicVerb(string notUsed)
        {
            if (CurrentValue.CallingEntity == "Grid")
            {
                SendConfiguration();
                return;
            }
            // Any earlier dynamic-verb tag is removed before the new one is added, so a cell keeps
            // one such tag. Example: tags "-Foo--DynamicVerb_run-" with InfinitiveVerb "walk" are
            // reduced to "-Foo-", and then "-DynamicVerb_walk-" is added.
            string settingTag = "-DynamicVerb_" + CurrentValue.InfinitiveVerb + "-";
            RemoveTagsThatContain((CallingEntity as Cell), "DynamicVerb");
            AddCellPluginTags((CallingEntity as Cell), settingTag);
            SendConfiguration();
        }

        void SetDynamicNoun(string notUsed)
        {
            if (CurrentValue.CallingEntity == "Grid")
            {
                SendConfiguration();
                return;
            }
            // Same replace-then-add sequence as for verbs, keyed on "DynamicNoun" and the
            // configured noun.
            string settingTag = "-DynamicNoun_" + CurrentValue.DynamicNoun + "-";
            RemoveTagsThatContain((CallingEntity as Cell), "DynamicNoun");
            AddCellPluginTags((CallingEntity as Cell), settingTag);
            SendConfiguration();
        }

        /// <summary>
        /// Rebuilds PluginTags from its hyphen-wrapped segments and drops each segment whose text
        /// contains filter, using a case-sensitive substring test. Matches do not overlap, so
        /// "-a--b-" yields a and b. Text that is not inside a -tag- pair is not carried into the
        /// result, and an empty tag string gives an empty result.
        /// </summary>
        public static void RemoveTagsThatContain(Cell inputCell, string filter)
        {
            MatchCollection matches = Regex.Matches(inputCell.PluginTags, "-(?<tag>[^-]+)-");
            StringBuilder newPluginTags = new StringBuilder();
            foreach (Match match in matches)
            {
                var matchValue = match.Groups["tag"].Value;
                if (!matchValue.Contains(filter))
                {
                    newPluginTags.Append("-" + matchValue + "-");
                }
            }
            inputCell.PluginTags = newPluginTags.ToString();
        }
    }
}
