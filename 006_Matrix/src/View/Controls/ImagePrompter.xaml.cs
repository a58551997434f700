/*
 * A Syncfusion list view that shows a strip of candidate symbol images and reports the user's
 * choice through two-way bindable properties. The constructor reads the current user's language
 * from the Autofac container, binds the internal ImagesList to PrompterListView, and picks a
 * per-language dictionary database path under local application data. ShowImages rebuilds
 * ImagesList from a collection of symbols, decoding each symbol's JSON path arrays and resolving
 * the names against that same folder. Selecting an item keeps the part of its file path after
 * "LocalState" in SelectedImageFile and sets CurrentImageName, and each size change recomputes the
 * grid's column count.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.ObjectModel;
using System.IO;
using Autofac;
using Syncfusion.ListView.XForms;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImagePrompter : Syncfusion.ListView.XForms.SfListView
    {
        /// <summary>
        /// The per-library fields below hold the lists of the symbol that ShowImages is walking;
        /// each symbol's images are added to the strip before the next symbol is read.
        /// </summary>
        private string _currentEnteredText;
        private List<string> _arasacImages;
        private List<string> _widgitColorImages;
        private List<string> _widgitBlackNWhiteImages;
        private List<string> _mayerJohnsonImages;
        private string _images5;
        private ObservableCollection<PrompterItem> _imagesList;

        public static readonly BindableProperty InputStringProperty = BindableProperty.Create(
            propertyName: "InputString",
            returnType: typeof(string),
            declaringType: typeof(ImagePrompter),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                // The callback forwards the new value as a string to AutoCompleteOnValueChanged
                // only when the bindable is an ImagePrompter, the new value is non-null and it is
                // not the same reference as the old value.
                if (bindable is ImagePrompter entryAC && newValue != null && newValue != oldValue)
                {
                    entryAC.AutoCompleteOnValueChanged(newValue.ToString());
                }
            });

        /// <summary>
        /// Binds two-way by default, so text written here by the control also flows back to the
        /// bound source.
        /// </summary>
        public string InputString
        {
            get { return (string)GetValue(InputStringProperty); }
            set { SetValue(InputStringProperty, value); }
        }


        public static readonly BindableProperty VisibilityModeProperty = BindableProperty.Create(
            propertyName: "VisibilityMode",
            returnType: typeof(VisibilityModeEnum),
            declaringType: typeof(ImagePrompter),
            defaultValue: VisibilityModeEnum.Auto,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {

            });

        public VisibilityModeEnum VisibilityMode
        {
            get { return (VisibilityModeEnum)GetValue(VisibilityModeProperty); }
            set { SetValue(VisibilityModeProperty, value); }
        }

        public static readonly BindableProperty SelectedImageFileProperty = BindableProperty.Create(
            propertyName: "SelectedImageFile",
            returnType: typeof(ImageSource),
            declaringType: typeof(ImagePrompter),
           defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {

            });

        public ImageSource SelectedImageFile
        {
            get { return (ImageSource)GetValue(SelectedImageFileProperty); }
            set { SetValue(SelectedImageFileProperty, value); }
        }


        public static readonly BindableProperty CurrentImageNameProperty = BindableProperty.Create(
            propertyName: "CurrentImageName",
            returnType: typeof(string),
            declaringType: typeof(ImagePrompter),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {

            });

        public string CurrentImageName
        {
            get { return (string)GetValue(CurrentImageNameProperty); }
            set { SetValue(CurrentImageNameProperty, value); }
        }

        public static readonly BindableProperty EnableAutoGridLayoutProperty = BindableProperty.Create(
            propertyName: "EnableAutoGridLayout",
            returnType: typeof(bool),
            declaringType: typeof(ImagePrompter),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {

            });

        public bool EnableAutoGridLayout
        {
            get { return (bool)GetValue(EnableAutoGridLayoutProperty); }
            set { SetValue(EnableAutoGridLayoutProperty, value); }
        }

        ObservableCollection<ISymbol> SymbolsCollection { get; set; }
        ObservableCollection<ISymbol> TempSymbolsCollection { get; set; }

        /// <summary>
        /// The setter raises change notification for ImagesList, but PrompterListView takes this
        /// collection as its ItemsSource only in the constructor, so assigning a new collection
        /// later does not rebind the list view.
        /// </summary>
        public ObservableCollection<PrompterItem> ImagesList { 
            get
            {
                return _imagesList;
            } 
            set
            {
                _imagesList = value;
                OnPropertyChanged(nameof(ImagesList));
            }
        }

        /// <summary>
        /// The "it-IT" default is replaced in the constructor by the current user's language.
        /// </summary>
        public string Language { get; private set; } = "it-IT";
        public string PredictionDbFolder { get; private set; } // variabile di scelta del fodler per il DB
        public string PredictionDbFullPath { get; private set; } // variabile di scelta del path di accesso al DB

        /// <summary>
        /// Backed by the attached IsImagePresentProperty declared at the end of the class.
        /// ShowImages sets it to true whenever it receives a non-empty list, and nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool IsImagePresent
        {
            get { return (bool)GetValue(IsImagePresentProperty); }
            set { SetValue(IsImagePresentProperty, value); }
        }

        public ImagePrompter()
        {
            InitializeComponent();
            // Resolving ICurrentStateService here means the container and a current user must
            // exist before the control is built from XAML.
            this.Language = App.Container.Resolve<ICurrentStateService>().CurrentUser.UserLanguage;
            this.PredictionDbFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // In a new instance these properties start null, so the ?? operators create fresh
            // collections and the following Clear calls have nothing to remove.
            this.SymbolsCollection = this.SymbolsCollection ?? new ObservableCollection<ISymbol>();
            this.SymbolsCollection.Clear();
            this.TempSymbolsCollection = this.TempSymbolsCollection ?? new ObservableCollection<ISymbol>();
            this.TempSymbolsCollection.Clear();

            this.ImagesList = this.ImagesList ?? new ObservableCollection<PrompterItem>();
            this.ImagesList.Clear();
            // Any earlier source is detached first, so the list view ends up bound to the same
            // ImagesList instance that ShowImages fills.
            if (this.PrompterListView.ItemsSource != null)
                this.PrompterListView.ItemsSource = null;
            this.PrompterListView.ItemsSource = this.ImagesList;

            // Maps the language tag to a dictionary file name. For example, "fr-FR" gives
            // LocalApplicationData/Dictionary_FRA.db, and any tag not listed, such as "pt-BR",
            // falls back to the Italian file.
            switch(this.Language)
            {
                case("it-IT"):
                    this.PredictionDbFullPath = Path.Combine(PredictionDbFolder, "Dictionary_ITA.db");
                    break;
                case ("en-US"):
                    this.PredictionDbFullPath = Path.Combine(PredictionDbFolder, "Dictionary_ENU.db");
                    break;
                case ("fr-FR"):
                    this.PredictionDbFullPath = Path.Combine(PredictionDbFolder, "Dictionary_FRA.db");
                    break;
                case ("de-DE"):
                    this.PredictionDbFullPath = Path.Combine(PredictionDbFolder, "Dictionary_DEU.db");
                    break;
                case ("es-ES"):
                    this.PredictionDbFullPath = Path.Combine(PredictionDbFolder, "Dictionary_ESN.db");
                    break;
                case ("ru-RU"):
                    this.PredictionDbFullPath = Path.Combine(PredictionDbFolder, "Dictionary_RUS.db");
                    break;
                default:
                    this.PredictionDbFullPath = Path.Combine(PredictionDbFolder, "Dictionary_ITA.db");
                    break;
            }

            // ResizeElements runs on every size change, so the column count follows the control's
            // current width.
            SizeChanged += ResizeElements;
        }
        
        private void AutoCompleteOnValueChanged(string text)
        {
        }

        /// <summary>
        /// Clears the strip, then refills it. A null or empty list leaves the strip empty and
        /// IsImagePresent unchanged. The loop walks a ToList snapshot, and for each symbol it adds
        /// the custom image first, then Widgit colour, Widgit black-and-white, Mayer-Johnson and
        /// finally Arasaac images, so the strip is grouped by symbol and ordered by library within
        /// each group.
        /// </summary>
        private void ShowImages(ObservableCollection<ISymbol> symbolsList)
        {
            this.ImagesList.Clear();
            if(symbolsList == null || !symbolsList.Any())
                return;

            this.IsImagePresent = true;
            foreach(var symbol in symbolsList.ToList())
            {
                // Each ImagePath property holds a JSON array of relative file names. A null symbol
                // or null path becomes an empty string, DeserializeObject returns null for it, and
                // the ?. then yields a null list, so that library is skipped. JSON that is not an
                // array fails the JArray cast and throws.
                this._arasacImages = ((JArray)JsonConvert.DeserializeObject(symbol?.ImagePath ?? String.Empty))?.ToObject<List<string>>();
                this._widgitColorImages = ((JArray)JsonConvert.DeserializeObject(symbol?.ImagePath2 ?? string.Empty))?.ToObject<List<string>>();
                this._widgitBlackNWhiteImages = ((JArray)JsonConvert.DeserializeObject(symbol?.ImagePath3 ?? string.Empty))?.ToObject<List<string>>();
                this._mayerJohnsonImages = ((JArray)JsonConvert.DeserializeObject(symbol?.ImagePath4 ?? string.Empty))?.ToObject<List<string>>();
                // ImagePath5 is a single path, used as-is: it is not parsed as JSON and not
                // combined with PredictionDbFolder.
                this._images5 = symbol?.ImagePath5 ?? string.Empty;

                if (!string.IsNullOrEmpty(this._images5))
                {
                    var img = ImageSource.FromFile(this._images5);
                    var s = new PrompterItem() { ImageSource = img, ImageBrand = "CustomSymbols" };
                    if (!this.ImagesList.Contains(s))
                    {
                        this.ImagesList.Add(s);
                    }
                }

                if (this._widgitColorImages != null && this._widgitColorImages.Any())
                {
                    this._widgitColorImages.ForEach(str =>
                    {
                        // Relative names are resolved against PredictionDbFolder. For example,
                        // "widgit/dog.png" becomes LocalApplicationData/widgit/dog.png.
                        var img = ImageSource.FromFile(Path.Combine(this.PredictionDbFolder, str));
                        var s = new PrompterItem() { ImageSource = img, ImageBrand = "WidgitColor" };
                        if (!this.ImagesList.Contains(s))
                        {
                            this.ImagesList.Add(s);
                        }
                    });
                }

                if (this._widgitBlackNWhiteImages != null && this._widgitBlackNWhiteImages.Any())
                {
                    this._widgitBlackNWhiteImages.ForEach(str =>
                    {
                        var img = ImageSource.FromFile(Path.Combine(this.PredictionDbFolder, str));
                        var s = new PrompterItem() { ImageSource = img, ImageBrand = "WidgitBlackAndWhite" };
                        if (!this.ImagesList.Contains(s))
                        {
                            this.ImagesList.Add(s);
                        }
                    });
                }


                if (this._mayerJohnsonImages != null && this._mayerJohnsonImages.Any())
                {
                    this._mayerJohnsonImages.ForEach(str =>
                    {
                        var img = ImageSource.FromFile(Path.Combine(this.PredictionDbFolder, str));

                        var s = new PrompterItem() { ImageSource = img, ImageBrand = "Mayer-Johnson" };
                        if (!this.ImagesList.Contains(s))
                        {
                            this.ImagesList.Add(s);
                        }
                    });
                }

                if (this._arasacImages != null && this._arasacImages.Any())
                {
                    this._arasacImages.ToList().ForEach(str =>
                    {
                        var img = ImageSource.FromFile(Path.Combine(this.PredictionDbFolder, str));
                        var s = new PrompterItem() { ImageSource = img, ImageBrand = "Arasaac" };
                        if (!this.ImagesList.Contains(s))
                        {
                            this.ImagesList.Add(s);
                        }
                    });
                }
            }

            // Scrolls back to the start without animation after a rebuild. FirstOrDefault returns
            // null when no symbol produced any image.
            var firstItem = this.ImagesList.FirstOrDefault();
            this.PrompterListView.ScrollTo(firstItem, Syncfusion.ListView.XForms.ScrollToPosition.Start, false);
        }

        private void PrompterListView_SelectionChanged(object sender, Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs e)
        {
            // LastOrDefault() gives null when AddedItems is empty. It picks the most recently selected item
            // when several arrive together.
            var currentGallery = e.AddedItems.LastOrDefault() as PrompterItem;
            if (currentGallery != null)
            {
                // The dynamic access to File works for the FileImageSource objects that ShowImages
                // creates through FromFile. Any other source type fails at run time because it has
                // no File member.
                var path = ((dynamic)currentGallery.ImageSource).File;
                if (path.Contains("LocalState"))
                {
                    // Keeps only the text after the first "LocalState". For example,
                    // ".../LocalState/widgit/dog.png" gives "/widgit/dog.png", which is converted
                    // implicitly to a file ImageSource when assigned. A path without "LocalState"
                    // leaves both properties unchanged.
                    var text = path.ToString().Split("LocalState")[1];

                    SelectedImageFile = text;
                    CurrentImageName = Path.GetFileName(currentGallery.ImageSource.ToString());
                }
            }
        }

        private void ResizeElements(object sender, EventArgs e)
        {
            // With auto layout on, the column count is the number of whole items that fit in the
            // current width. With it off, the strip always has one column.
            if (EnableAutoGridLayout)
            {
                // For example, a Width of 600 and an ItemSize of 120 give 5 columns, and 250 gives
                // 2.08, truncated to 2. A Width of 100 gives 0.83, below 1, so SpanCount keeps its
                // previous value.
                double itemsRowCount = Width / ItemSize;
                if (itemsRowCount >= 1)
                {
                    GridLayout.SpanCount = (int)itemsRowCount;
                }
            }
            else
                GridLayout.SpanCount = 1;
        }




        #region SelectorBarBrushes

        public enum VisibilityModeEnum
        {
            Auto = 0,
            Manual = 1
        }

        /// <summary>
        /// Created as an attached property with a default of false and two-way binding. It backs
        /// the IsImagePresent instance property declared earlier.
        /// </summary>
        public static BindableProperty IsImagePresentProperty = BindableProperty.CreateAttached("IsImagePresent", typeof(bool), typeof(ImagePrompter), false, BindingMode.TwoWay);
        #endregion
    }
}
