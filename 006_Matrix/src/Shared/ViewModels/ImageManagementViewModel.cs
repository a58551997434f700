/*
 * Lets the user pick an image as a symbol, a device file, a web search result or a camera photo,
 * and assigns the chosen file path to whichever owner was registered, such as the user profile, a
 * contact, a website, a structure set, a grid or a cell's content. Initialize resets the symbol
 * search state and then runs SetImageOwnerCommand, which records _owner and DestinationPath.
 * SetImage later works out _filePath from its argument, makes it relative to the app folder, and
 * writes it into the model that matches _owner. SetDefaultImage restores defaults for that same
 * owner. Changing the brand, language, tags or search text starts background symbol searches, and
 * a version counter publishes only the latest result. Camera capture, photo deletion and camera
 * on/off are sent out as MessagingCenter messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Matrix.DataAccess;
using Matrix.DataAccess.UnitOfWork;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Interfaces.Services.Utility;
using Matrix.Shared.Models;
using Matrix.Shared.Resources;
using Matrix.View.Controls;
using Matrix.ViewModels;
using Xamarin.Forms;
using Matrix.Services;

namespace Matrix.Shared.ViewModels
{
    /// <summary>
    /// Services come from App.Container, and commands are created once in the constructor. The
    /// fields _owner, DestinationPath and _filePath are shared by the command handlers and the
    /// SelectedSymbol setter.
    /// </summary>
    public class ImageManagementViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// SetImageOwnerCommand has to run before SetImageCommand or SetDefaultImageCommand,
        /// because both of those branch on _owner. If _owner is unset, neither one changes any
        /// model.
        /// </summary>
        public ICommand SetImageOwnerCommand { get; private set; }
        public ICommand SetDefaultImageCommand { get; private set; }
        public ICommand SetImageCommand { get; private set; }
        public ICommand TakePhotoCommand { get; private set; }
        public ICommand DeletePhotoCommand { get; private set; }
        public ICommand SelectedImagePopupCommand { get; private set; }

        //private
        private readonly ICurrentStateService currentStateService;
        private readonly IStructureSetService structureSetService;
        private readonly ISymbolsService symbolsService;


        /// <summary>
        /// Holds the four picker modes built in the constructor. SelectedImagePopupCommandChanged
        /// matches on their Text values, so renaming a Text changes which camera message is sent.
        /// </summary>
        public ObservableCollection<SelectionImageMode> SelectionImageModeList
        {
            get => _selectionImageModeList;
            set
            {
                _selectionImageModeList = value;
                OnPropertyChanged(nameof(SelectionImageModeList));
            }
        }
        private ObservableCollection<SelectionImageMode> _selectionImageModeList;

        public SelectionImageMode SelectedMode
        {
            get => _selectedMode;
            set
            {
                _selectedMode = value;
                OnPropertyChanged(nameof(SelectedMode));
            }
        }
        private SelectionImageMode _selectedMode;

        /// <summary>
        /// SetImageOwner sets this to the folder where picker uploads and web downloads are
        /// written. While it is null or empty, SetImage returns without doing anything.
        /// </summary>
        public string DestinationPath
        {
            get => _destinationPath;
            set
            {
                _destinationPath = value;
                OnPropertyChanged(nameof(DestinationPath));
            }
        }
        private string _destinationPath;
        /// <summary>
        /// Path.Combine with a single argument returns that argument, so this equals
        /// AppViewModel.Folder as read when the instance is created.
        /// </summary>
        private string appPath = Path.Combine(AppViewModel.Folder);
        
        /// <summary>
        /// _owner records which model SetImage and SetDefaultImage update. _filePath keeps its
        /// value between calls, so a SetImage call whose argument doesn't set it reuses the last
        /// path, which may come from SelectedSymbol.
        /// </summary>
        private string _owner { get; set; }
        private string _fileName { get; set; }
        private string _filePath { get; set; }
        

        public ObservableCollection<string> AvailableBrands { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// There is no equality check here, so assigning the same brand still queues a search. The
        /// search itself returns at once until searchActivated is true.
        /// </summary>
        public string SelectedBrand
        {
            get => _selectedBrand;
            set
            {
                _selectedBrand = value;
                OnPropertyChanged(nameof(SelectedBrand));
                
                Task.Run(() => OnSearchSymbolsAsync());
            }
        }
        private string _selectedBrand;

        public ObservableCollection<string> AvailableLanguages { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// Only a real change goes on. The tags are reloaded first, which also clears SelectedTags,
        /// so the queued search never combines old tags with the new language.
        /// </summary>
        public string SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                if (_selectedLanguage == value)
                {
                    return;
                }
                _selectedLanguage = value;
                OnPropertyChanged(nameof(SelectedLanguage));
                
                UpdateAvailableTags();
                
                Task.Run(() => OnSearchSymbolsAsync());
            }
        }
        private string _selectedLanguage;

        public ObservableCollection<string> AvailableTags { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// UpdateAvailableTags empties this list in place, and that raises no PropertyChanged.
        /// Initialize assigns a new list before setting the language so that Clear has a list to
        /// work on.
        /// </summary>
        public List<string> SelectedTags
        {
            get => _selectedTags;
            set
            {
                _selectedTags = value;
                OnPropertyChanged(nameof(SelectedTags));
                
                Task.Run(() => OnSearchSymbolsAsync());
            }
        }
        private List<string> _selectedTags;

        /// <summary>
        /// The first real change sets searchActivated. Until then, every queued search returns
        /// early. Initialize sets the text to empty as its last step, which turns searching on the
        /// first time because the field starts as null.
        /// </summary>
        public string SymbolSearchText
        {
            get => _symbolSearchText;
            set
            {
                if (_symbolSearchText == value)
                {
                    return;
                }

                _symbolSearchText = value;
                OnPropertyChanged(nameof(SymbolSearchText));
                
                searchActivated = true;
                Task.Run(() => OnSearchSymbolsAsync());
            }
        }
        private string _symbolSearchText;
        /// <summary>
        /// Nothing in this class sets this back to false, so once a text change has happened, later
        /// brand, tag or language changes also search.
        /// </summary>
        private bool searchActivated;
        /// <summary>
        /// Each search increments this counter before it awaits and remembers the new value. For
        /// example, if search 1 and search 2 start and search 1 finishes last, its main-thread
        /// callback sees counter value 2 and drops its results.
        /// </summary>
        private int symbolSearchVersion;
        
        /// <summary>
        /// The whole collection is replaced instead of being edited, and the reference check skips
        /// a notification when the same instance is assigned again.
        /// </summary>
        public ObservableCollection<TextImageSuggestion> SymbolResults
        {
            get => _symbolResults;
            set
            {
                if (_symbolResults == value)
                {
                    return;
                }
                
                _symbolResults = value;
                OnPropertyChanged(nameof(SymbolResults));
            }
        }
        private ObservableCollection<TextImageSuggestion> _symbolResults;
        
        /// <summary>
        /// When a symbol is picked, its path is stored for a later SetImage call with a
        /// TextImageSuggestion, which leaves _filePath as it is. If ImagePath is already rooted,
        /// Path.Combine returns it unchanged.
        /// </summary>
        public TextImageSuggestion SelectedSymbol
        {
            get => _selectedSymbol;
            set
            {
                _selectedSymbol = value;
                OnPropertyChanged(nameof(SelectedSymbol));
                
                if (value == null)
                {
                    return;
                }
                _filePath = Path.Combine(AppViewModel.Folder, value.ImagePath);
            }
        }
        private TextImageSuggestion _selectedSymbol;

        /// <summary>
        /// Starts at 1. A new keyword search resets it to 1, and LoadMoreWebImages increments it
        /// before each request.
        /// </summary>
        private int webImagePageindex = 1;

        /// <summary>
        /// WebImagesCount is updated only when the collection is replaced, so in-place changes such
        /// as the Clear in SearchWebImages leave the count as it was.
        /// </summary>
        public ObservableCollection<WebImage> WebImages
        {
            get => webImages;
            set
            {
                if (webImages == value)
                {
                    return;
                }

                webImages = value;

                if (webImages != null)
                {
                    WebImagesCount = webImages.Count;
                }
                else
                {
                    WebImagesCount = 0;
                }

                OnPropertyChanged(nameof(WebImages));
            }
        }

        private ObservableCollection<WebImage> webImages;

        public int WebImagesCount
        {
            get => webImagesCount;
            set
            {
                if (webImagesCount == value)
                {
                    return;
                }

                webImagesCount = value;
                OnPropertyChanged(nameof(WebImagesCount));
            }
        }

        private int webImagesCount;

        private IWebImageSearchService webImageSearchService;

        public Command SearchWebImagesCommand { get; protected set; }
        public Command LoadMoreWebImagesCommand { get; protected set; }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public ImageManagementViewModel()
        {
            
            // Initialize services
            currentStateService = App.Container.Resolve<ICurrentStateService>();
            // Every service is resolved in the constructor, so the container has to be built
            // before this view model is created.
            structureSetService = App.Container.Resolve<IStructureSetService>();
            symbolsService = App.Container.Resolve<ISymbolsService>();
            webImageSearchService = App.Container.Resolve<IWebImageSearchService>();

            //instance commands
            SearchWebImagesCommand = new Command(p => SearchWebImages(p));
            // LoadMoreWebImages returns a Task. Command takes it as an action and does not await
            // it.
            LoadMoreWebImagesCommand = new Command(p => LoadMoreWebImages(p));
            SelectedImagePopupCommand = new Command(p => SelectedImagePopupCommandChanged());
            SetImageOwnerCommand = new Command(p => SetImageOwner(p));
            SetImageCommand = new Command(p => SetImage(p));
            SetDefaultImageCommand = new Command((n) => SetDefaultImage());
            // The camera and delete commands only send a message with this view model as the
            // sender. No state here changes.
            TakePhotoCommand = new Command((p) =>
                MessagingCenter.Send<ImageManagementViewModel>(this, "TakePic"));
            DeletePhotoCommand = new Command((p) =>
                MessagingCenter.Send<ImageManagementViewModel>(this, "DeletePic"));

            //populate collection
            SelectionImageModeList = new ObservableCollection<SelectionImageMode>
            {
                new SelectionImageMode()
                {
                    // The image paths use backslashes, and the Text values are the strings that
                    // SelectedImagePopupCommandChanged switches on.
                    Text = "Symbols",
                    Image = "Images\\SpadeMini.png",
                    SecondImage = "Images\\SpadeMiniN.png"
                },
                new SelectionImageMode()
                {
                    Text = "ImageFromDevice",
                    Image = "Images\\FolderMini.png",
                    SecondImage = "Images\\FolderMiniN.png"
                },
                new SelectionImageMode()
                {
                    Text = "ImageFromWeb",
                    Image = "Images\\WebSearchMini.png",
                    SecondImage = "Images\\WebSearchMiniN.png"
                },
                new SelectionImageMode()
                {
                    Text = "Camera",
                    Image = "Images\\SFCameraMini.png",
                    SecondImage = "Images\\SFCameraMiniN.png"
                }
            };

            // The list was just filled, so this picks the "Symbols" mode.
            SelectedMode = SelectionImageModeList?.FirstOrDefault();


            // The brand choices are the enum's member names. FavoriteSymbolBrand is assigned to
            // SelectedBrand in Initialize without checking it against this list.
            AvailableBrands = new ObservableCollection<string>(Enum.GetNames(typeof(Enums.SymbolsBrandsEnum)));
            
            var availableLanguages = symbolsService.GetAvailableLanguages();
            // If the service returns null or an empty sequence, "IT" becomes the only language
            // offered.
            if (availableLanguages is not null && availableLanguages.Any())
            {
                AvailableLanguages = new ObservableCollection<string>(availableLanguages);
            }
            else
            {
                AvailableLanguages = new ObservableCollection<string>() { "IT" };
            }
        }

        /// <summary>
        /// Order matters here. SymbolResults is reset, then SelectedTags gets a new list before
        /// SelectedLanguage calls UpdateAvailableTags, which clears it. Each setter queues a
        /// search, and the version counter leaves only the last one's result. UpdateAvailableTags
        /// runs again because the language setter skips it when the language is unchanged. Finally
        /// the owner is set from value.
        /// </summary>
        internal void Initialize(object value)
        {
            SymbolResults = new ObservableCollection<TextImageSuggestion>();
            
            SelectedBrand = App.Container.Resolve<ICurrentStateService>().CurrentUserSettings.FavoriteSymbolBrand;
            SelectedTags = new List<string>();
            SelectedLanguage = PredictionLanguageIfInDatabase();
            SymbolSearchText = string.Empty;
            
            UpdateAvailableTags();
            SetImageOwnerCommand.Execute(value);
        }

        /// <summary>
        /// Returns the first available language that starts with the user's prediction language.
        /// For example, "en" with the list ["de", "en-GB"] gives "en-GB". First throws when nothing
        /// matches or the list is null, and the catch then falls back to the service's first
        /// language.
        /// </summary>
        private string PredictionLanguageIfInDatabase()
        {
            var userLanguage = App.Container.Resolve<ICurrentStateService>()
                .CurrentUserSettings.UserPredictionLanguage.ToString();
            var availableLanguages = symbolsService.GetAvailableLanguages();
            
            try
            {
                return availableLanguages.First(x => x.StartsWith(userLanguage));
            }
            catch (Exception)
            {
                // user language not found return first language
                return symbolsService.GetCurrentFirstlanguage();
            }
        }

        /// <summary>
        /// Refills AvailableTags in place so bound views keep the same collection, then empties
        /// SelectedTags. Any exception is caught and dropped, which leaves the tags as far as they
        /// got.
        /// </summary>
        private void UpdateAvailableTags()
        {
            try
            {
                // Get tags for the language
                var tags = symbolsService.GetAvailableTagsByLanguage(SelectedLanguage);
                // Reset
                AvailableTags.Clear();

                if (tags != null)
                {
                    foreach (var t in tags)
                    {
                        AvailableTags.Add(t);
                    }
                }

                SelectedTags.Clear();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread through Task.Run. A blank brand or language and an empty
        /// tag list are passed as null instead of one-item or empty lists. At most 20 results are
        /// requested. Any exception ends the search without publishing anything.
        /// </summary>
        private async Task OnSearchSymbolsAsync()
        {
            try
            {
                if (!searchActivated)
                {
                    return;
                }

                // The version is taken before the await, so searches started later get higher
                // numbers no matter when they finish.
                var version = System.Threading.Interlocked.Increment(ref symbolSearchVersion);
                
                // Get search brands
                var brands = string.IsNullOrWhiteSpace(SelectedBrand) ? null : new List<string> { SelectedBrand };
                
                // Get search language
                var languages = string.IsNullOrWhiteSpace(SelectedLanguage) ? null : new List<string> { SelectedLanguage };
                
                // Get search tags
                var tags = SelectedTags.Any() ? SelectedTags.ToList() : null;

                // Search symbols
                var roots = await symbolsService.SearchImagesAsync(SymbolSearchText ?? string.Empty, 20, brands, languages, tags);
                var suggestions = new ObservableCollection<TextImageSuggestion>();
                // Each result is a (Path, Word) tuple. The path is joined to AppViewModel.Folder,
                // so suggestions carry full paths.
                foreach (var (Path, Word) in roots)
                {
                    suggestions.Add(new TextImageSuggestion { Word = Word, ImagePath = System.IO.Path.Combine(AppViewModel.Folder, Path) });
                }
                // SymbolResults is bound to the UI, so it is assigned on the main thread, and only
                // if no newer search has started since this one.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Volatile.Read gets the latest counter value written by other threads.
                    if (version == System.Threading.Volatile.Read(ref symbolSearchVersion))
                    {
                        SymbolResults = suggestions;
                    }
                });
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// The "Camera" mode sends "CA_On", and the other three modes send "CA_Off". Any other Text
        /// sends nothing.
        /// </summary>
        public void SelectedImagePopupCommandChanged()
        {
            switch (SelectedMode.Text)
            {
                case "Symbols" or "ImageFromDevice" or "ImageFromWeb":
                    MessagingCenter.Send(this, "CA_Off");
                    break;
                case "Camera":
                    MessagingCenter.Send(this, "CA_On");
                    break;
            }
        }

        /// <summary>
        /// Works from p.ToString(), so a view instance passed in is matched by its type name.
        /// Profile owners write under Folder/Profiles/&lt;user ID&gt;, and structure owners write
        /// under Folder/&lt;DBName&gt;. For example, "CustomSymbol" gives
        /// Folder/Profiles/&lt;ID&gt;/CustomSymbols. Null or an unknown string leaves _owner and
        /// DestinationPath as they were.
        /// </summary>
        private void SetImageOwner(object p)
        {
            if (p == null)
            {
                return;
            }

            switch (p.ToString())
            {
                case "Matrix.View.Editor.ChooseUserView":
                    _owner = "UserPreviewImage";
                    DestinationPath = Path.Combine(appPath, "Profiles", currentStateService.CurrentUser.ID);
                    break;
                case "CustomSymbol":
                    _owner = "CustomSymbol";
                    DestinationPath = Path.Combine(appPath, "Profiles", currentStateService.CurrentUser.ID, "CustomSymbols");
                    break;
                case "ContactPreviewImage":
                    _owner = "ContactPreviewImage";
                    DestinationPath = Path.Combine(appPath, "Profiles", currentStateService.CurrentUser.ID);
                    break;
                case "WebSitePreviewImage":
                    _owner = "WebSitePreviewImage";
                    DestinationPath = Path.Combine(appPath, "Profiles", currentStateService.CurrentUser.ID);
                    break;
                case "StructurePreviewImage":
                    _owner = "StructurePreviewImage";
                    DestinationPath = Path.Combine(appPath, currentStateService.CurrentStructureSet.DBName);
                    break;
                case "StructureBackgroundImage":
                    _owner = "StructureBackgroundImage";
                    DestinationPath = Path.Combine(appPath, currentStateService.CurrentStructureSet.DBName, "Media", "Images");
                    break;
                case "GridPreviewImage":
                    _owner = "GridPreviewImage";
                    DestinationPath = Path.Combine(appPath, currentStateService.CurrentStructureSet.DBName);
                    break;
                case "GridBackgroundImage":
                    _owner = "GridBackgroundImage";
                    DestinationPath = Path.Combine(appPath, currentStateService.CurrentStructureSet.DBName, "Media", "Images");
                    break;
                case "ContentImage":
                    _owner = "ContentImage";
                    DestinationPath = Path.Combine(appPath, currentStateService.CurrentStructureSet.DBName, "Media", "Images");
                    break;
            }
        }

        /// <summary>
        /// async void, so callers can't await it, and every exception is caught and dropped. It
        /// works in three steps. First it resolves _filePath from the kind of argument, then it
        /// cuts the path down to a part relative to the app data folder, then it stores that path
        /// on the model for _owner.
        /// </summary>
        private async void SetImage(object p)
        {
            try
            {
                if (!string.IsNullOrEmpty(DestinationPath))
                {
                    switch (p)
                    {
                        // A tuple provides its first item as the path. The second item is not
                        // used.
                        case ValueTuple<string, string> pair:
                            _filePath = pair.Item1;
                            break;
                        // This constant is matched before the general string case. The upload call
                        // returns the stored file name, and a blank result ends the method without
                        // changing any model.
                        case "ImageFromPicker":
                            _fileName = await ExtensionCommand.CallAsync<string>(Commands.ImageUpload, DestinationPath);
                            if (string.IsNullOrWhiteSpace(_fileName))
                            {
                                return;
                            }
                            _filePath = Path.Combine(DestinationPath, _fileName);
                            MessagingCenter.Send(this, "PickerImageChosen");
                            break;
                        // A backslash path that contains one of the three markers is split and
                        // joined again with Path.Combine, so it uses the platform separator. For
                        // example, "Arasac\\a\\b.png" becomes "Arasac/a/b.png" where the separator
                        // is '/'.
                        case string:
                            {
                                if (p.ToString().Contains("\\") && (p.ToString().Contains("Arasac") || p.ToString().Contains("Widgit") || p.ToString().Contains("CustomSymbols")))// from arasac and widgit
                                {
                                    var parts = p.ToString().Split('\\');
                                    _filePath = Path.Combine(parts);
                                }
                                else
                                {
                                    _filePath = p.ToString();
                                }
                                break;
                            }
                        // The file is named after the image's GUID Key, so repeated downloads
                        // don't collide. _filePath is still absolute at this point, and
                        // WriteWebImage depends on that before the prefix is cut off below.
                        case WebImage webImage:
                            _fileName = webImage.Key + ".png";
                            _filePath = Path.Combine(DestinationPath, _fileName);
                            var httpClient = new System.Net.WebClient();
                            var contents = await httpClient.DownloadDataTaskAsync(new Uri(webImage.OriginalImageUrl));
                            // The file is fully written before the owner below is updated.
                            await WriteWebImage(contents);
                            break;
                        default:
                            {
                                // For a TextImageSuggestion or null, _filePath is left as it was.
                                // A suggestion relies on the SelectedSymbol setter having already
                                // set it.
                                if (p is not TextImageSuggestion && p != null)
                                {
                                    _filePath = p.ToString();
                                }

                                break;
                            }
                    }

                    if (string.IsNullOrEmpty(_filePath))
                    {
                        return;
                    }

                    //remove the path before my data
                    if (_filePath.Contains("LocalState"))
                    {
                        _filePath = _filePath.Split(new[] { "LocalState" + Path.DirectorySeparatorChar }, StringSplitOptions.None)[1];
                    }
                    else if (_filePath.Contains("File:"))
                    {
                        // The same idea for paths that carry a "File: \\" prefix: only the text
                        // after it is kept.
                        _filePath = _filePath.Split(new[] { "File: \\" }, StringSplitOptions.None)[1];
                    }

                    var settings = App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;
                    var structureSet = currentStateService.CurrentStructureSet;
                    switch (_owner)
                    {
                        // The old preview file is deleted before the new relative path is stored
                        // and the user record is saved.
                        case "UserPreviewImage":

                            var user = App.Container.Resolve<ICurrentStateService>().CurrentUser;
                            this.removeFileFromDevice(Path.Combine(AppViewModel.Folder, user.PreviewImage));
                            user.PreviewImage = _filePath;
                            await App.Container.Resolve<IGenericRepository<User>>().UpdateAsync(user.ID, user);
                            break;
                        // The path is only handed to the UserSettingsViewModel instance from the
                        // container. Nothing is saved here.
                        case "CustomSymbol":
                            App.Container.Resolve<UserSettingsViewModel>().ImageToAdd = this._filePath;
                            break;
                        // Only the in-memory contact changes, and it is skipped when there are no
                        // current settings.
                        case "ContactPreviewImage":
                            if (settings != null)
                            {
                                settings.CurrentUserContact.ContactImagePath = _filePath;
                            }
   
                            break;
                        case "WebSitePreviewImage":
                            App.Container.Resolve<ICurrentStateService>().CurrentUserSettings.CurrentWebsite.Image = _filePath;
                            break;
                        // Removes the old preview from the set's Media/Images folder, then saves
                        // the new path through the repository.
                        case "StructurePreviewImage":

                            this.removeFileFromDevice(Path.Combine(appPath, structureSet.DBName, "Media", "Images", structureSet.PreviewImage));
                            structureSet.PreviewImage = _filePath;
                            await App.Container.Resolve<IGenericRepository<StructureSet>>().UpdateAsync(structureSet.ID, structureSet);
                            
                            break;
                        // Writes to the user database configuration and saves it, not to the
                        // structure set record.
                        case "StructureBackgroundImage":
                            AppViewModel.App.UserDB.VMDBConfiguration.Current.EntityBackgroundImage = _filePath;
                            AppViewModel.App.UserDB.VMDBConfiguration.Save(null);
                            break;
                        // The old preview is removed from both possible locations, because stored
                        // previews may sit in the set's Media/Images folder or directly under the
                        // app folder. The edit is committed before the starting-grid check, and
                        // that check then copies the new preview to the structure set.
                        case "GridPreviewImage":
                            var grid = currentStateService.CurrentGrid;

                            this.removeFileFromDevice(Path.Combine(appPath, structureSet.DBName, "Media", "Images", grid.PreviewImage));
                            this.removeFileFromDevice(Path.Combine(appPath, grid.PreviewImage));
                            
                            grid.PreviewImage = _filePath;
                            var unitOfWork = App.Container.Resolve<IUnitOfWork>();
                            
                            await unitOfWork.GridRepository.EditAsync(grid);
                            await unitOfWork.CompleteAsync();
                            
                            await Task.Delay(100);

                            // Update structure set preview image if starting grid
                            if (grid.IsStartingGrid)
                            {
                                await structureSetService.SetPreviewImage(structureSet.ID, grid.PreviewImage);
                            }
                            break;
                        // The old background is queued in GridBackgroundImagePathToRemove instead
                        // of being deleted now, and only WorkingGrid is changed. Nothing here
                        // saves it.
                        case "GridBackgroundImage":
                            var gridEditorViewModel = App.Container.Resolve<GridEditorViewModel>();
                            gridEditorViewModel.GridBackgroundImagePathToRemove.Add(gridEditorViewModel.WorkingGrid.EntityBackgroundImage);
                            gridEditorViewModel.WorkingGrid.EntityBackgroundImage = _filePath;
                            
                            break;
                        // IsSymbolImage is true only when the argument was a TextImageSuggestion.
                        // All other sources mark the image as a non-symbol.
                        case "ContentImage":
                        {
                            // Find in the VM
                            var cellDescriptor = App.Container.Resolve<GridEditorViewModel>()?.SelectedCellDescriptor;
                            var viewModel = cellDescriptor?.DisplayedIControlViewModel as TextImageViewModel;
                            var textImageConf = viewModel?.CurrentValue;

                            if (textImageConf is not null)
                            {
                                textImageConf.IsSymbolImage = p is TextImageSuggestion;
                                textImageConf.SourceImagePath = _filePath;
                                viewModel.IsImagePresent = true;
                            }
                            
                            break;
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        
        /// <summary>
        /// File.Delete does not throw when the file is missing, and any other exception, such as a
        /// missing directory, is ignored too. Callers can therefore delete old images without
        /// checking first.
        /// </summary>
        private void removeFileFromDevice(string filePath)
        {
            try
            {
                File.Delete(filePath);
            }
            catch { }
        }

        /// <summary>
        /// Writes to the absolute _filePath that SetImage has just set. File.Create overwrites an
        /// existing file, and the using declaration closes the stream when the method returns.
        /// </summary>
        private async Task WriteWebImage(byte[] imageData)
        {
            using var imageOutputFile = File.Create(this._filePath);
            await imageOutputFile.WriteAsync(imageData, 0, imageData.Length);
        }
        
        /// <summary>
        /// Puts back the built-in default file names, or empty strings, for the current owner, and
        /// saves where a repository is used. "CustomSymbol" has no case, so nothing happens for it.
        /// There is no catch here, unlike SetImage.
        /// </summary>
        private async void SetDefaultImage()
        {
            var structureSet = currentStateService.CurrentStructureSet;

            switch (_owner)
            {
                case "UserPreviewImage":
                    this.removeFileFromDevice(Path.Combine(AppViewModel.Folder, currentStateService.CurrentUser.PreviewImage));
                    currentStateService.CurrentUser.PreviewImage = "AutoUserPreview.png";
                    await App.Container.Resolve<IGenericRepository<User>>().UpdateAsync(currentStateService.CurrentUser.ID, currentStateService.CurrentUser);
                    break;
                case "ContactPreviewImage":
                    currentStateService.CurrentUserSettings.CurrentUserContact.ContactImagePath = "";

                    break;
                case "WebSitePreviewImage":
                    currentStateService.CurrentUserSettings.CurrentWebsite.Image = "";
                    break;
                case "StructurePreviewImage":
                    this.removeFileFromDevice(Path.Combine(appPath, structureSet.DBName, "Media", "Images", structureSet.PreviewImage));
                    structureSet.PreviewImage = "AutoStructurePreview.png";
                    await App.Container.Resolve<IGenericRepository<StructureSet>>().UpdateAsync(structureSet.ID, structureSet);
                    break;
                case "StructureBackgroundImage":
                    structureSet.EntityBackgroundImage = "";
                    await App.Container.Resolve<IGenericRepository<StructureSet>>().UpdateAsync(structureSet.ID, structureSet);
                    break;

                case "GridPreviewImage":
                    this.removeFileFromDevice(Path.Combine(appPath, structureSet.DBName, "Media", "Images", currentStateService.CurrentGrid.PreviewImage));
                    currentStateService.CurrentGrid.PreviewImage = "AutoGridPreview.jpg";
                    await App.Container.Resolve<IGenericRepository<Models.Grid>>().UpdateAsync(currentStateService.CurrentGrid.ID, currentStateService.CurrentGrid);
                    break;
                case "GridBackgroundImage":
                    App.Container.Resolve<GridEditorViewModel>().WorkingGrid.EntityBackgroundImage = "";
                    break;
                case "ContentImage":
                {
                    // Find in the VM
                    var viewModel = App.Container.Resolve<GridEditorViewModel>()?.SelectedCellDescriptor?.DisplayedIControlViewModel as TextImageViewModel;
                    var textImageConf = viewModel?.CurrentValue;

                    if (textImageConf is not null)
                    {
                        textImageConf.IsSymbolImage = false;
                        textImageConf.SourceImagePath = string.Empty;
                        viewModel.IsImagePresent = false;
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Starts a new keyword search. A parameter that is not a string is ignored, the page goes
        /// back to 1, and the results replace the list.
        /// </summary>
        private async void SearchWebImages(object parameter)
        {
            if (parameter is not string keyword)
            {
                return;
            }

            WebImages?.Clear();
            webImagePageindex = 1;

            var webImages = await SearchWebImages(keyword);
            WebImages = new ObservableCollection<WebImage>(webImages);
        }

        /// <summary>
        /// Each call moves to the next page and replaces the shown list with that page instead of
        /// appending. A new search resets the page index.
        /// </summary>
        private async Task LoadMoreWebImages(object parameter)
        {
            if (parameter is not string keyword)
            {
                return;
            }

            // The index is incremented before the request, so the first call after a new search
            // asks for page 2.
            webImagePageindex++;

            var webImages = await SearchWebImages(keyword, pageIndex: webImagePageindex);
            WebImages = new ObservableCollection<WebImage>(webImages);
        }

        /// <summary>
        /// Asks for 35 images per page at medium resolution by default. Results are used only when
        /// ResultData is a sequence of URL strings, and otherwise an empty list is returned. Each
        /// image gets a new GUID key, which SetImage later uses as its file name.
        /// </summary>
        private async Task<List<WebImage>> SearchWebImages(string searchText, int pageIndex = 1,
            Enums.MediaResolution mediaQuality = Enums.MediaResolution.Medium)
        {
            var webImages = new List<WebImage>();
            var httpRequestResult = await webImageSearchService.SearchImagesAsync(searchText, 35, pageIndex, mediaQuality);
            
            if (httpRequestResult is {ResultData: IEnumerable<string> images})
            {
                foreach (var imageUrl in images)
                {
                    var webImage = new WebImage
                    {
                        // OriginalImageUrl will be used to download the image
                        Key = Guid.NewGuid().ToString(), OriginalImageUrl = imageUrl,
                    };
                    webImages.Add(webImage);
                }
            }
            
            return webImages;
        }

        /// <summary>
        /// CallerMemberName fills in the name when it is left out, but every caller here passes
        /// nameof explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
