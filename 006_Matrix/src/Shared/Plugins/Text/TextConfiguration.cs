/*
 * Stores the text plugin's settings as properties on ConfigBase. Most setters compare the new
 * value with the stored one and, only when they differ, call OnPropertyChanged with the previous
 * value and the property name. InfinitiveVerb, DynamicNoun, AIInstructions, TextColor and
 * SelectedAITaskPreset store their value without that call. Some setters change other properties:
 * the two action flags write SelectedActionType, and the AI preset and language setters rebuild
 * AIInstructions through MatrixAIService.CreateInstructionsFromPreset. Any text written straight
 * into AIInstructions can therefore be replaced by a later preset or language change.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Plugins;
using Matrix.Shared.Services;
using System.Collections.Generic;

namespace Matrix.Shared.Plugins.Text
{
    /// <summary>
    /// OnPropertyChanged comes from ConfigBase and is always given the old value first and the
    /// property name second. The new value can be read back from the property itself.
    /// </summary>
    public class TextConfiguration : ConfigBase
    {
        /// <summary>
        /// Starts as true, so a new configuration highlights the cell unless this is turned off.
        /// </summary>
        bool _highlightCell = true;

        bool _isTextPushAction;
        bool _isTextEditAction;
        private string _selectedActionType;
        private string _selectedCommandType;
        string _textToPush;

        Persona _personToUse;
        // is female introduced as this is what is typically specified by a UI
        bool _useFemaleIfAvaiable;
        // gender
        GrammarGender _grammarGenderToUse;
        /// <summary>
        /// These two flags are separate fields with separate setters, and nothing here keeps them
        /// opposite. Both can be true, or both false, at the same time.
        /// </summary>
        bool isNotPersistant;
        bool isPersistant;
        bool isForAlreadyInsertedVerb;

        /// <summary>
        /// The empty string and empty lists give every setter and reader a non-null starting value.
        /// </summary>
        string selectedVerbalTense = "";
         GrammarCase selectedVerbalCase;
        /// <summary>
        /// The list setters compare references, so calling Add or Remove on the current list raises
        /// no notification. Only assigning a different list instance does.
        /// </summary>
        List<string> selectedVerbalTenses = new List<string>();
        List<string> selectedPersonas = new List<string>();
        string dynamicVerb = "";
        string dynamicNoun = "";

        AITaskPresets selectedAITaskPreset;
        AILanguagesForTranslation selectedAILanguageForTranslation;
        /// <summary>
        /// An empty string here makes the SelectedAITaskPreset setter build instructions even when
        /// the same preset is assigned again.
        /// </summary>
        string _AIInstructions = "";
        bool resetAIEveryQuery = false;

        string _textColor = "FF000000";

        AdvancedPluginExecutionModes _shiftPluginExecutionMode;

        public bool IsTextPushAction
        {
            get
            {
                return _isTextPushAction;
            }

            set
            {
                _isTextPushAction = value;
                // The action type is set only when true is assigned, so clearing this flag
                // leaves the current action type.
                if (value)
                {
                    // The SelectedActionType setter notifies only on a real change. Setting
                    // IsTextPushAction to true twice in a row therefore raises one notification,
                    // not two.
                    SelectedActionType = "PushText";
                }
            }
        }

        public bool IsTextEditAction
        {
            get
            {
                return _isTextEditAction;
            }

            set
            {
                _isTextEditAction = value;
                // Like IsTextPushAction, assigning true selects "EditText", so whichever of the
                // two flags was set true last decides the action type.
                if (value)
                {
                    SelectedActionType = "EditText";
                }
            }
        }

        public string SelectedActionType
        {
            get
            {
                return _selectedActionType;
            }

            set
            {
                // Assigning the value already held does nothing, which also stops repeated flag
                // assignments from raising duplicate notifications.
                if (_selectedActionType != value)
                {
                    var oldValue = _selectedActionType;
                    _selectedActionType = value;
                    // The old value is captured before the field is overwritten, because
                    // afterwards only the new value would be left.
                    OnPropertyChanged(oldValue, "SelectedActionType");
                }


            }
        }

        public string SelectedCommandType
        {
            get
            {
                return _selectedCommandType;
            }

            set
            {
                if (_selectedCommandType != value)
                {
                    var oldValue = _selectedCommandType;
                    _selectedCommandType = value;
                    OnPropertyChanged(oldValue, "SelectedCommandType");
                }

            }
        }

        public string TextToPush
        {
            get
            {
                return _textToPush;
            }

            set
            {
                if (_textToPush != value)
                {
                    var oldValue = _textToPush;
                    _textToPush = value;
                    OnPropertyChanged(oldValue, "TextToPush");
                }

            }
        }
        public bool HighlightCell
        {
            get
            {
                return _highlightCell;
            }
            set
            {
                if (_highlightCell != value)
                {
                    var oldValue = _highlightCell;
                    _highlightCell = value;
                    OnPropertyChanged(oldValue, "HighlightCell");
                }
            }
        }

        public Persona PersonToUse
        {
            get
            { return _personToUse; }
            set
            {
                if (_personToUse != value)
                {
                    var oldValue = _personToUse;
                    _personToUse = value;
                    OnPropertyChanged(oldValue, "PersonToUse");
                }
            }
        }


        public bool UseFemaleIfAvaiable
        {
            get
            {
                return _useFemaleIfAvaiable;
            }
            set
            {
                if (_useFemaleIfAvaiable != value)
                {
                    var oldValue = _useFemaleIfAvaiable;
                    _useFemaleIfAvaiable = value;
                    OnPropertyChanged(oldValue, "UseFemaleIfAvaiable");
                }
            }
        }

        public GrammarGender GrammarGenderToUse
        {
            get
            {
                return _grammarGenderToUse;
            }
            set
            {
                if (_grammarGenderToUse != value)
                {
                    var oldValue = _grammarGenderToUse;
                    _grammarGenderToUse = value;
                    OnPropertyChanged(oldValue, "GrammarGenderToUse");
                }
            }
        }
        /// <summary>
        /// Follows the same compare, store and notify pattern as the other setters, with no link to
        /// IsPersistant.
        /// </summary>
        public bool IsNotPersistant
        {
            get
            {
                return isNotPersistant;
            }
            set
            {
                if (isNotPersistant != value)
                {
                    var oldValue = isNotPersistant;
                    isNotPersistant = value;
                    OnPropertyChanged(oldValue, "IsNotPersistant");
                }
            }
        }
        public bool IsPersistant
        {
            get
            {
                return isPersistant;
            }
            set
            {
                if (isPersistant != value)
                {
                    var oldValue = isPersistant;
                    isPersistant = value;
                    OnPropertyChanged(oldValue, "IsPersistant");
                }
            }
        }

        public bool IsForAlreadyInsertedVerb
        {
            get
            {
                return isForAlreadyInsertedVerb;
            }
            set
            {
                if (isForAlreadyInsertedVerb != value)
                {
                    var oldValue = isForAlreadyInsertedVerb;
                    isForAlreadyInsertedVerb = value;
                    OnPropertyChanged(oldValue, "IsForAlreadyInsertedVerb");
                }
            }
        }

        public string SelectedVerbalTense
        {
            get
            {
                return selectedVerbalTense;
            }
            set
            {
                if (selectedVerbalTense != value)
                {
                    var oldValue = selectedVerbalTense;
                    selectedVerbalTense = value;
                    OnPropertyChanged(oldValue, "SelectedVerbalTense");
                }
            }
        }
        public GrammarCase SelectedVerbalCase
        {
            get
            {
                return selectedVerbalCase;
            }
            set
            {
                if (selectedVerbalCase != value)
                {
                    var oldValue = selectedVerbalCase;
                    selectedVerbalCase = value;
                    OnPropertyChanged(oldValue, "SelectedVerbalCase");
                }
            }
        }

        public List<string> SelectedVerbalTenses
        {
            get
            {
                return selectedVerbalTenses;
            }
            set
            {
                // Reference comparison: assigning a new list with the same contents still counts
                // as a change and notifies.
                if (selectedVerbalTenses != value)
                {
                    var oldValue = selectedVerbalTenses;
                    selectedVerbalTenses = value;
                    OnPropertyChanged(oldValue, "SelectedVerbalTenses");
                }
            }
        }

        public List<string> SelectedPersonas
        {
            get
            {
                return selectedPersonas;
            }
            set
            {
                if (selectedPersonas != value)
                {
                    var oldValue = selectedPersonas;
                    selectedPersonas = value;
                    OnPropertyChanged(oldValue, "SelectedPersonas");
                }
            }
        }
        /// <summary>
        /// The value is kept in the dynamicVerb field. The setter only stores it and raises no
        /// change notification.
        /// </summary>
        public string InfinitiveVerb
        {
            get
            {
                return dynamicVerb;
            }
            set
            {
                if (dynamicVerb != value)
                {
                    dynamicVerb = value;
                }
            }
        }

        /// <summary>
        /// Like InfinitiveVerb, this only stores the value and does not call OnPropertyChanged.
        /// </summary>
        public string DynamicNoun
        {
            get
            {
                return dynamicNoun;
            }
            set
            {
                if (dynamicNoun != value)
                {
                    dynamicNoun = value;
                }
            }
        }

        public AITaskPresets SelectedAITaskPreset
        {
            get
            {
                return selectedAITaskPreset;
            }
            set
            {
                // Instructions are rebuilt when the preset changes or when AIInstructions is still
                // empty. For example, assigning TranslateTo while TranslateTo is already selected
                // and the instructions are "" generates them. If the instructions are non-empty,
                // the same assignment does nothing and any edited text is kept. This setter does
                // not call OnPropertyChanged.
                if (selectedAITaskPreset != value || AIInstructions == "")
                {
                    selectedAITaskPreset = value;
                    // The value is built from the language selected now. If the language is
                    // changed later, the language setter rebuilds the instructions only for
                    // TranslateTo.
                    AIInstructions = MatrixAIService.CreateInstructionsFromPreset(SelectedAILanguageForTranslation, value);
                }
            }
        }
        public AILanguagesForTranslation SelectedAILanguageForTranslation
        {
            get
            {
                return selectedAILanguageForTranslation;
            }
            set
            {
                if (selectedAILanguageForTranslation != value)
                {
                    var oldValue = selectedAILanguageForTranslation;
                    selectedAILanguageForTranslation = value;
                    // Among the presets, only TranslateTo uses the language here. Under any other
                    // preset, changing the language leaves AIInstructions, including hand-edited
                    // text, untouched.
                    if (SelectedAITaskPreset == AITaskPresets.TranslateTo)
                    {
                        // The new language value is passed directly; the backing field already
                        // holds it at this point.
                        AIInstructions = MatrixAIService.CreateInstructionsFromPreset(value, SelectedAITaskPreset);
                    }

                    // Notification comes after AIInstructions is rebuilt, so a listener reading
                    // the configuration sees instructions that match the new language.
                    OnPropertyChanged(oldValue, "SelectedAILanguageForTranslation");
                }
            }
        }
        public string AIInstructions
        {
            get
            {
                return _AIInstructions;
            }
            set
            {
                // Direct assignment raises no notification. A later preset change, or a language
                // change under TranslateTo, overwrites this text.
                if (_AIInstructions != value)
                {
                    _AIInstructions = value;
                }
            }
        }

        public bool ResetAIEveryQuery
        {
            get
            {
                return resetAIEveryQuery;
            }
            set
            {
                // The notification is raised only when the flag actually flips.
                if (resetAIEveryQuery != value)
                {
                    var oldValue = resetAIEveryQuery;
                    resetAIEveryQuery = value;
                    OnPropertyChanged(oldValue, "ResetAIEveryQuery");
                }            
            }
        }

        public string TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                // Stores the colour string as given, without checking its format and without
                // notifying.
                if (_textColor != value)
                {
                    _textColor = value;
                }
            }
        }

        public AdvancedPluginExecutionModes ShiftPluginExecutionMode
        {
            get
            {
                return _shiftPluginExecutionMode;
            }
            set
            {
                // The enum is compared by value, so assigning the current mode again does nothing.
                if (_shiftPluginExecutionMode != value)
                {
                    var oldValue = _shiftPluginExecutionMode;
                    _shiftPluginExecutionMode = value;
                    OnPropertyChanged(oldValue, "ShiftPluginExecutionMode");
                }
            }
        }
    }
}
