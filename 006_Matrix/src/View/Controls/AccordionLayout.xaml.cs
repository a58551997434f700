/*
 * Builds an expandable section in which a header view and a body view share a lazily created
 * two-row grid, and tapping the header toggles IsExpanded. Toggling shows or hides the body and
 * switches the row spacing between 6 and 0. Changes to HeaderContent and Content are handled by
 * ManageHeaderContent and ManageContent, which install the grid as the base content.
 * ManageExpanding does nothing until that grid exists.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ContentProperty(nameof(Content))]
    public partial class AccordionLayout : ContentView
    {
        #region Constructors

        public AccordionLayout()
        {
            InitializeComponent();

            // The tap recognizer built in ManageHeaderContent copies whatever this property holds
            // at that moment, so the command has to exist before a header is assigned.
            ExpandCommand = new Command(() => Expand());

            // With no grid yet, ManageExpanding returns at once; a body added later still gets the
            // right visibility because ManageContent reads IsExpanded itself.
            ManageExpanding(IsExpanded);
        }

        #endregion


        #region Properties

        public ICommand ExpandCommand { get; internal set; }
        internal Grid ContentGrid { get; set; }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public Xamarin.Forms.View HeaderContent
        {
            get => (Xamarin.Forms.View)GetValue(HeaderContentProperty);
            set => SetValue(HeaderContentProperty, value);
        }

        /// <summary>
        /// Hides ContentView.Content: this property holds only the body view, while the base
        /// Content is set to ContentGrid.
        /// </summary>
        public new Xamarin.Forms.View Content
        {
            get => (Xamarin.Forms.View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        #endregion


        #region Bindable Properties

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool),
                typeof(AccordionLayout), false, propertyChanged: (bindable, oldValue, newValue) => ((AccordionLayout)bindable).ManageExpanding((bool)newValue));
       


        public static readonly BindableProperty HeaderContentProperty =
            BindableProperty.Create(nameof(HeaderContent), typeof(Xamarin.Forms.View),
                typeof(AccordionLayout), default, propertyChanged: (bindable, oldValue, newValue) => ((AccordionLayout)bindable).ManageHeaderContent((Xamarin.Forms.View)oldValue, (Xamarin.Forms.View)newValue));

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(Xamarin.Forms.View),
                typeof(AccordionLayout), default, propertyChanged: (bindable, oldValue, newValue) => ((AccordionLayout)bindable).ManageContent((Xamarin.Forms.View)oldValue, (Xamarin.Forms.View)newValue));

        #endregion


        #region Methods

        /// <summary>
        /// Only the first call creates the grid, so header and body always land in the same one;
        /// row 0 sizes to the header and row 1 takes the remaining space.
        /// </summary>
        private void CreateContentGrid()
        {
            if (ContentGrid != null)
            {
                return;
            }

            ContentGrid = new Grid
            {
                RowSpacing = IsExpanded ? 6 : 0,
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition{ Height = GridLength.Auto},
                    new RowDefinition{ Height = GridLength.Star}
                }
            };
          
        }

        private void ManageHeaderContent(Xamarin.Forms.View oldHeaderContent, Xamarin.Forms.View newHeaderContent)
        {
            if (oldHeaderContent != null)
            {
                // The grid exists here, because an old header was only added after
                // CreateContentGrid had run.
                ContentGrid.Children.Remove(oldHeaderContent);
            }

            if (newHeaderContent != null)
            {
                CreateContentGrid();
                var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1, Command = ExpandCommand };
                newHeaderContent.GestureRecognizers.Add(tapGestureRecognizer);

                ContentGrid.Children.Add(newHeaderContent, 0, 0);
                base.Content = ContentGrid;
            }
        }

        private void ManageContent(Xamarin.Forms.View oldContent, Xamarin.Forms.View newContent)
        {
            if (oldContent != null)
            {
                ContentGrid.Children.Remove(oldContent);
            }

            if (newContent != null)
            {
                CreateContentGrid();
                // Visibility follows the current state, so a body assigned while collapsed starts
                // hidden.
                newContent.IsVisible = IsExpanded;

                ContentGrid.Children.Add(newContent, 0, 1);
                base.Content = ContentGrid;
            }
        }

        /// <summary>
        /// Runs on every IsExpanded change; the 6 or 0 spacing matches the value CreateContentGrid
        /// picks, so a collapsed section leaves no gap under the header.
        /// </summary>
        private void ManageExpanding(bool isExpanded)
        {
            if (ContentGrid == null)
            {
                return;
            }

            if (isExpanded)
            {
                ContentGrid.RowSpacing = 6;
                if (Content != null)
                {
                    Content.IsVisible = true;
                }
            }
            else
            {
                ContentGrid.RowSpacing = 0;
                if (Content != null)
                {
                    Content.IsVisible = false;
                }
            }
        }



        /// <summary>
        /// Toggles rather than only expanding, and the IsExpanded change callback then calls
        /// ManageExpanding.
        /// </summary>
        public void Expand()
        {
            IsExpanded = !IsExpanded;
        }
        #endregion
    }
}
