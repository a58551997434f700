/*
 * Hosts a browser in a two-row Xamarin.Forms grid, with a search bar in the top row and a content
 * view in the second row, where an error panel can take the content view's place. The constructor
 * builds the layout and attaches the size and messaging handlers. Setting the binding context to a
 * DBrowserViewModel binds the search bar's text and styling to that view model. Recognised web
 * error names show the error panel and set HasErrors on the view model, and RemoveErrorView undoes
 * both. Dispose detaches the handlers and bindings, then disposes the platform renderer and the
 * view model.
 */
using Autofac;
using Matrix.Shared.Extensions;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Browser;
using Matrix.Shared.Resources;
using Matrix.Shared.ViewModels;
using Matrix.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Controls.IControls.Internet.DBrowser
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [EditorIControl(typeof(DBrowserEditorView), typeof(DBrowserConf), typeof(DBrowserViewModel), 2)]
    [Description("it-IT", "Visualizza un controllo browser per la navigazione")]
    [Description("us-US", "Shows a browser control")]
    public partial class DBrowser : Grid, IControl, IDisposable, IPlayerIControl, IRenderedControl, IBackgroundOperation
    {
        /// <summary>
        /// Stored as the browser-specific renderer interface. The setter casts, so assigning a
        /// renderer that does not implement IControlBrowserPlatformRenderer throws
        /// InvalidCastException.
        /// </summary>
        IControlBrowserPlatformRenderer _lastBrowserPlatformRendererInstance;

        //Costruttore
        public DBrowser()
        {
            InitializeComponent();
            // InitAsync contains no await, so it runs to completion here, and the rows, children,
            // handlers and subscription exist before the constructor returns.
            InitAsync();
        }

        /// <summary>
        /// Change callback: clearing ErrorView removes the old panel from Children and shows
        /// IControlView again. Setting a panel hides IControlView so that only the panel is visible
        /// in row 1.
        /// </summary>
        public static readonly BindableProperty ErrorViewProperty = BindableProperty.Create("ErrorView", typeof(StackLayout),
            typeof(DBrowser), null, BindingMode.OneWay, null, new BindableProperty.BindingPropertyChangedDelegate(
                delegate (BindableObject bindable, object value, object newValue)
                {
                    DBrowser owner = (DBrowser)bindable;
                    if(newValue == null)
                    {
                        if (value != null)
                            owner.Children.Remove((StackLayout)value);

                        if (owner.IControlView != null && !owner.IControlView.IsVisible)
                            owner.IControlView.IsVisible = true;
                    }
                    else
                    {
                        if(owner.IControlView != null)
                            owner.IControlView.IsVisible = false;
                    }
                }), null, null, null);

        public DBrowserViewModel BrowserVM { get; set; }
        public IControlPlatformRenderer LastPlatformRendererInstance
        {
            get => _lastBrowserPlatformRendererInstance;
            set
            {
                if (_lastBrowserPlatformRendererInstance == value)
                    return;

                _lastBrowserPlatformRendererInstance = (IControlBrowserPlatformRenderer)value;
            }
        }
        public SearchBar UpperSearchBar { get; set; }
        public ContentView IControlView { get; set; }
        public StackLayout ErrorView { get => (StackLayout)GetValue(ErrorViewProperty); set => SetValue(ErrorViewProperty, value); }

        object IPlayerIControl.BindingContext { get => BindingContext; set => BindingContext = value; }

        /// <summary>
        /// Records the control's size and its absolute position. X and Y are relative to the
        /// parent, so the loop adds up the positions along the ParentView chain; for example, X=10
        /// inside a parent at X=50 inside a root at X=0 gives an offset X of 60.
        /// </summary>
        void DBrowser_SizeChanged(object sender, EventArgs e)
        {
            AppViewModel.App.DBrowserSize = new Size(Width, Height);

            //https://github.com/xamarin/Xamarin.Forms/issues/11166
            VisualElement visualElement = ParentView;
            var x = this.X;
            var y = this.Y;
            while (visualElement != null)
            {
                x += visualElement.X;
                y += visualElement.Y;
                visualElement = visualElement.ParentView;
            }

            AppViewModel.App.DBrowserOffset = new Point(x, y);
        }

        public void SubscribeFromMessaging()
        {
            // The handler passes the string payload to ManageSearch, which focuses the search bar
            // only when that payload is itself "BP_GoToSearchBar".
            MessagingCenter.Subscribe<BrowserPlugin, string>(this, "BP_GoToSearchBar", (s, m) => ManageSearch(m));
        }

        public void UnsubscribeFromMessaging()
        {
            MessagingCenter.Unsubscribe<BrowserPlugin, string>(this, "BP_GoToSearchBar");
        }

        protected override void OnBindingContextChanged()
        {
            // A context that is not a DBrowserViewModel, including null, is ignored, and BrowserVM
            // and the existing bindings stay as they were.
            if (!(BindingContext is DBrowserViewModel vm)) return;
            
            BrowserVM = vm;

            // TwoWay, so text typed into the search bar is written back to CurrentUri.
            UpperSearchBar.SetBinding(SearchBar.TextProperty, new Binding { Source = BindingContext, Path = "CurrentUri", Mode = BindingMode.TwoWay });
            UpperSearchBar.SetBinding(SearchBar.FontSizeProperty, new Binding { Source = BindingContext, Path = "CurrentValue.TextSize" });
            UpperSearchBar.SetBinding(SearchBar.TextColorProperty, new Binding { Source = BindingContext, Path = "CurrentValue.TextColor" });
            UpperSearchBar.SetBinding(SearchBar.FontFamilyProperty, new Binding { Source = BindingContext, Path = "CurrentValue.FontFamily" });
            UpperSearchBar.SetBinding(VisualElement.BackgroundColorProperty, new Binding { Source = BindingContext, Path = "CurrentValue.BackgroundColor" });
            UpperSearchBar.SetBinding(VisualElement.IsVisibleProperty, new Binding { Source = BindingContext, Path = "CurrentValue.IsSearchBarVisible" });
        }

        void ManageSearch(string message)
        {
            if (UpperSearchBar == null) return;
            if (message == "BP_GoToSearchBar")
            {
                UpperSearchBar.Focus();
            }
        }

        /// <summary>
        /// Only these five status names show the panel; any other value does nothing. Nothing in
        /// this method hides the panel.
        /// </summary>
        public void ManageWebErrorStatus(string errorType)
        {
            if (errorType == "ConnectionAborted" || errorType == "Disconnected" || errorType == "CannotConnect" ||
                errorType == "NotFound" || errorType == "AccessDenied")
            {
                ShowErrorView(errorType);
            }
        }
        public void ShowErrorView(string errorType)
        {
            // Allows at most one panel; calls made while a panel is already shown do nothing.
            if (ErrorView != null) return;
            
            // Assigning ErrorView here fires the property callback, which hides IControlView
            // before the panel is added to the grid.
            ErrorView = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Padding = 10,
                Spacing = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            DInfoLabel currentLabel = new DInfoLabel()
            {
                MarkerBackgroundColor = Color.FromHex("ff3300")
            };
            currentLabel.InfoText = "Error";
            ErrorView.Children.Add(currentLabel);

            // Placed in column 0, row 1, the same cell as IControlView.
            Children.Add(ErrorView, 0, 1);

            // Needs a DBrowserViewModel binding context to have been set first, because BrowserVM
            // is otherwise null.
            BrowserVM.HasErrors = true;
        }
        public void RemoveErrorView()
        {
            if (ErrorView == null) return;

            Children.Remove(ErrorView);
            // Setting null fires the property callback, which makes IControlView visible again.
            ErrorView = null;

            BrowserVM.HasErrors = false;
        }

        public void Focus()
        {
        }

        public void Dispose()
        {
            UnsubscribeFromMessaging();

            SizeChanged -= DBrowser_SizeChanged;

            // UpperSearchBar is never null after the constructor, so these unbinding calls need no
            // null check.
            RemoveBinding(ErrorViewProperty);
            UpperSearchBar.RemoveBinding(SearchBar.TextProperty);
            UpperSearchBar.RemoveBinding(SearchBar.FontSizeProperty);
            UpperSearchBar.RemoveBinding(SearchBar.TextColorProperty);
            UpperSearchBar.RemoveBinding(SearchBar.FontFamilyProperty);
            UpperSearchBar.RemoveBinding(VisualElement.BackgroundColorProperty);
            UpperSearchBar.RemoveBinding(VisualElement.IsVisibleProperty);

            if (LastPlatformRendererInstance != null)
            {
                LastPlatformRendererInstance.CustomDispose();
                // The renderer and view model are set to null after disposal, so a second Dispose
                // call skips them.
                LastPlatformRendererInstance = null;
            }

            if (BrowserVM != null)
            {
                BrowserVM.Dispose();
                BrowserVM = null;
            }
        }

        public object GetClassInstance()
        {
            // Resolves an instance through DependencyService instead of returning this control.
            return DependencyService.Get<DBrowser>();
        }

        public async Task InitAsync()
        {
            if (UpperSearchBar == null)
            {
                UpperSearchBar = new SearchBar()
                {
                    Margin = new Thickness(0, 0, 0, 2)
                };
            }
            if(IControlView == null)
            {
                IControlView = new ContentView();
            }

            // Row 0 has Auto height and sizes to the search bar. Row 1 is Star and takes the
            // remaining height for the browser view or the error panel.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Auto) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
            this.RowSpacing = 0;

            Children.Add(UpperSearchBar, 0, 0);
            Children.Add(IControlView, 0, 1);

            // Keeps AppViewModel's stored browser size and offset up to date as the layout
            // changes.
            SizeChanged += DBrowser_SizeChanged;

            SubscribeFromMessaging();
        }
    }
}
