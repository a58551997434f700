/*
 * Drives the text-and-image content of a cell. When CurrentParent changes, ParentCell follows, and
 * this view model subscribes to that cell's PropertyChanged. Letter, dynamic verb or dynamic noun
 * markers in the cell's PluginTags then fill CurrentValue.ContentText, either from the matching
 * plugin configuration or from the tag text, and turn CanEditText off. Init builds the symbol
 * image command and the list of text positions, OnCurrentChange keeps IsImagePresent in line with
 * the current image path, and Dispose drops the cell subscription.
 */
using Autofac;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using Xamarin.Forms;
using Matrix.Shared.Utility;
using FFImageLoading;
using FFImageLoading.Forms.Args;
using Matrix.Shared.Plugins;
using Matrix.Shared.Plugins.Text;
using Matrix.ViewModels;
using Cell = Matrix.Shared.Models.Cell;
using Matrix.Services;



namespace Matrix.Shared.ViewModels
{
    public class TextImageViewModel : Shared.Plugins.VMPluginContent<TextImageConf>
    {
        #region FIELDS
        Cell _parentCell;

        ObservableCollection<string> _textPositionsList;

        bool _isImagePresent = false;

        /// <summary>
        /// Starts true, and is cleared whenever a letter, verb or noun marker controls the text.
        /// </summary>
        bool _canEditText = true;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// The cell whose plugin tags decide the text. Its setter moves the event subscription
        /// through OnParentCellChanged and raises no property notification of its own.
        /// </summary>
        public Cell ParentCell
        {
            get { return _parentCell; }
            set
            {
                if (_parentCell == value) { return; }
                var oldValue = _parentCell;
                _parentCell = value;
                OnParentCellChanged(oldValue, value);
            }
        }
        public ObservableCollection<string> TextPositionsList
        {
            get { return _textPositionsList; }
            set
            {
                if (_textPositionsList == value) { return; }
                var oldValue = _textPositionsList;
                _textPositionsList = value;
                OnPropertyChanged(oldValue);
            }
        }
        public bool IsImagePresent
        {
            get { return _isImagePresent; }
            set
            {
                if (_isImagePresent == value) { return; }
                var oldValue = _isImagePresent;
                _isImagePresent = value;
                OnPropertyChanged(oldValue);
            }
        }
        public bool CanEditText
        {
            get { return _canEditText; }
            set
            {
                if (_canEditText == value) { return; }
                var oldValue = _canEditText;
                _canEditText = value;
                OnPropertyChanged(oldValue);
            }
        }
        #endregion

        #region COMMANDS
        public Command SetSymbolImageCommand { get; set; }
        #endregion

        #region METHODS
        /// <summary>
        /// The x =&gt; false query matches no content until another query is set, and NoSetCurrent
        /// is passed as true.
        /// </summary>
        public TextImageViewModel()
            : base(x => false, NoSetCurrent: true)
        {
        }

        public TextImageViewModel(
            Expression<Func<Content, bool>> query = null,
            Includes<Content> Includes = null,
            bool NoSetCurrent = false)
                : base(query: query, Includes: Includes, NoSetCurrent: NoSetCurrent)
        {
        }

        /// <summary>
        /// Copies the query, includes and NoSetCurrent flag of another content view model.
        /// </summary>
        public TextImageViewModel(ViewModelBase<Content> ViewModel)
        : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }

        public override void Init()
        {
            // The command and the positions list are set up after base.Init.
            base.Init();

            SetSymbolImageCommand = new Command((object item) =>
            {
                this.SetSymbolImage(item);
            });

            // An existing list is kept: the reassignment below then meets the setter's equality
            // check and raises nothing, so repeated Init calls do not rebuild it.
            var textPositionsList = TextPositionsList;
            if (textPositionsList == null)
            {
                textPositionsList = new ObservableCollection<string>();
                textPositionsList.Add("Left");
                textPositionsList.Add("Top");
                textPositionsList.Add("Right");
                textPositionsList.Add("Bottom");
                textPositionsList.Add("Center");
            }

            TextPositionsList = textPositionsList;
        }
        private void SetSymbolImage(object item)
        {
            SetSourceImagePath(item);
        }
        public override void OnCurrentChange(Content oldValue, Content newValue)
        {
            base.OnCurrentChange(oldValue, newValue);

            // Recomputed after the base switch; a null current value and an empty path both give
            // false.
            this.IsImagePresent = !string.IsNullOrEmpty(this.CurrentValue?.SourceImagePath);
        }
        private void OnParentCellChanged(Cell oldValue, Cell newValue)
        {
            if (oldValue != null)
            {
                // The old cell is released first, so its later changes no longer reach this view
                // model.
                oldValue.PropertyChanged -= ParentCell_PropertyChanged;
            }

            if (newValue != null)
            {
                // Removing before adding keeps exactly one subscription, even if the same cell was
                // already subscribed.
                ParentCell.PropertyChanged -= ParentCell_PropertyChanged;
                ParentCell.PropertyChanged += ParentCell_PropertyChanged;

                // Text editing is on unless the tags turn it off.
                CanEditText = true;
                // Any one of the three markers turns editing off; for example, tags containing
                // "-Letter_A-" give false.
                if (!string.IsNullOrWhiteSpace(newValue.PluginTags))
                {
                    if (newValue.PluginTags.Contains("-Letter_"))
                    {
                        CanEditText = false;
                    }
                    else if (newValue.PluginTags.Contains("-DynamicVerb_"))
                    {
                        CanEditText = false;
                    }
                    else if (newValue.PluginTags.Contains("-DynamicNoun_"))
                    {
                        CanEditText = false;
                    }
                }
            }
        }
        private void ParentCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Cell c = sender as Cell;

            if (c != null)
            {
                // On a plugin change the markers are tried in the order letter, verb, noun. The
                // first one whose last execution plugin configuration also carries that marker
                // writes the text and returns.
                if (e.PropertyName == "ExecutionPlugins")
                {
                    if (!string.IsNullOrWhiteSpace(c.PluginTags))
                    {
                        if (c.PluginTags.Contains("-Letter_"))
                        {
                            // Only the last execution plugin counts; its configuration is
                            // deserialized by the PluginsManager resolved from the App container.
                            ExecutionPlugin lastExecutionPlugin = c.ExecutionPlugins?.LastOrDefault();

                            var conf = App.Container.Resolve<Shared.Plugins.PluginsManager>()?
                                .GetDeserializedConf<TextConfiguration>(lastExecutionPlugin).PluginWorkItemData;

                            if (conf?.Tags?.Contains("-Letter_") ?? false)
                            {
                                // A letter is shown fully upper-cased, taken from the
                                // configuration's Name.
                                this.CurrentValue.ContentText = conf.Name.ToUpper();
                                CanEditText = false;
                                return;
                            }
                        }
                        if (c.PluginTags.Contains("-DynamicVerb_"))
                        {
                            ExecutionPlugin lastExecutionPlugin = c.ExecutionPlugins?.LastOrDefault();

                            var conf = App.Container.Resolve<Shared.Plugins.PluginsManager>()?
                                .GetDeserializedConf<TextConfiguration>(lastExecutionPlugin);

                            if (conf?.PluginWorkItemData.Tags?.Contains("-DynamicVerb_") ?? false)
                            {
                                // Only the first character is upper-cased, so "walk" becomes
                                // "Walk"; the noun branch does the same with DynamicNoun.
                                this.CurrentValue.ContentText = char.ToUpper(conf.InfinitiveVerb[0]).ToString() +
                                    conf.InfinitiveVerb.Substring(1);
                                CanEditText = false;
                                return;
                            }
                        }
                        if (c.PluginTags.Contains("-DynamicNoun_"))
                        {
                            ExecutionPlugin lastExecutionPlugin = c.ExecutionPlugins?.LastOrDefault();

                            var conf = App.Container.Resolve<Shared.Plugins.PluginsManager>()?
                                .GetDeserializedConf<TextConfiguration>(lastExecutionPlugin);

                            if (conf?.PluginWorkItemData.Tags?.Contains("-DynamicNoun_") ?? false)
                            {
                                this.CurrentValue.ContentText = char.ToUpper(conf.DynamicNoun[0]).ToString() +
                                    conf.DynamicNoun.Substring(1);
                                CanEditText = false;
                                return;
                            }
                        }
                    }

                    // Reached when the tags are blank or no marker's configuration matched, so
                    // editing is turned back on.
                    CanEditText = true;
                }
                // On a tag change the text comes from the tag itself, with verb checked before
                // noun and no letter case. Editing is turned off here, but this branch never turns
                // it back on.
                if (e.PropertyName == "PluginTags" && c.PluginTags != null)
                {
                    if (c.PluginTags.Contains("-DynamicVerb_"))
                    {
                        ExecutionPlugin lastExecutionPlugin = c.ExecutionPlugins?.LastOrDefault();

                        var conf = App.Container.Resolve<Shared.Plugins.PluginsManager>();
                        // For the tags "x-DynamicVerb_walk-y" this yields "walk", which is shown
                        // as "Walk".
                        var testVerb = ExtractFromTag("-DynamicVerb_", c.PluginTags);

                        this.CurrentValue.ContentText = char.ToUpper(testVerb[0]).ToString() + testVerb.Substring(1);
                        CanEditText = false;
                    }
                    else if (c.PluginTags.Contains("-DynamicNoun_"))
                    {
                        ExecutionPlugin lastExecutionPlugin = c.ExecutionPlugins?.LastOrDefault();

                        var conf = App.Container.Resolve<Shared.Plugins.PluginsManager>();
                        var testNoun = ExtractFromTag("-DynamicNoun_", c.PluginTags);

                        this.CurrentValue.ContentText = char.ToUpper(testNoun[0]).ToString() + testNoun.Substring(1);
                        CanEditText = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text between marker and the next hyphen after it. With marker
        /// "-DynamicNoun_" (13 characters) and input "-DynamicNoun_cat-", the start index moves
        /// from 0 to 13, the hyphen is found at 16, and Substring(13, 3) gives "cat". A missing
        /// marker or a missing closing hyphen gives null.
        /// </summary>
        public static string ExtractFromTag(string marker, string input)
        {
            int startIndex = input.IndexOf(marker);
            if (startIndex == -1)
            {
                return null;
            }

            startIndex += marker.Length;

            int endIndex = input.IndexOf('-', startIndex);
            if (endIndex == -1)
            {
                return null;
            }

            return input.Substring(startIndex, endIndex - startIndex);
        }

        public override void OnPropertyChanged(object oldValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(oldValue, propertyName);

            // CurrentParent changes feed ParentCell; a parent that is not a Cell becomes null,
            // which drops the subscription.
            if (propertyName == nameof(CurrentParent))
            {
                ParentCell = CurrentParent as Cell;
            }
        }

        public override void OnPropertyCurrentChange(Content entity, string propertyName)
        {
            base.OnPropertyCurrentChange(entity, propertyName);
        }
        public override void OnItemPropertyChange(Content entity, string propertyName)
        {
            base.OnItemPropertyChange(entity, propertyName);
        }

        public override void CurrentValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.CurrentValue_PropertyChanged(sender, e);
        }

        /// <summary>
        /// Only TextImageSuggestion items are applied; anything else, null included, leaves the
        /// content unchanged.
        /// </summary>
        public async void SetSourceImagePath(object file)
        {
            TextImageSuggestion t = file as TextImageSuggestion;

            if (t != null)
            {
                this.CurrentValue.IsSymbolImage = true;
                // Marks the image as a symbol, stores the suggestion's path as a string, and sets
                // IsImagePresent to true.
                this.CurrentValue.SourceImagePath = t.ImagePath.ToString();
                this.IsImagePresent = true;
            }
        }

        public override void Dispose()
        {
            // Removes the handler added in OnParentCellChanged.
            if (this.ParentCell != null)
            {
                this.ParentCell.PropertyChanged -= this.ParentCell_PropertyChanged;
            }
        }
        #endregion
    }
}
