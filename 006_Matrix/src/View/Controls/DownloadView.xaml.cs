/*
 * Displays a download's title, item counts and progress bar as a Xamarin.Forms view driven by
 * bindable properties. Each property-changed callback copies the new value into a XAML span or the
 * progress bar. Changes to the downloaded count or the percentage then call TryToEndDownload,
 * which sets IsDownloadEnded once both end conditions hold. IsDownloadEnded raises PropertyChanged
 * so bindings can observe it, and the shown code only ever sets it to true.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadView : ContentView
    {
        #region Dependency Properties

        public static readonly BindableProperty TotalItemsToDownloadCountProperty =
            BindableProperty.Create(nameof(TotalItemsToDownloadCount), typeof(int), typeof(DownloadView), 0,
                BindingMode.OneWay, propertyChanged: (bindable, value, newValue) =>
                {
                    var control = (DownloadView)bindable;
                    // Unlike the downloaded count, a new total only updates its span and does not
                    // re-check the end condition.
                    control.ItemsToDownloadCountSpan.Text = newValue.ToString();                    
                });

        public static readonly BindableProperty DownloadedItemsCountProperty =
            BindableProperty.Create(nameof(DownloadedItemsCount), typeof(int), typeof(DownloadView), 0,
                BindingMode.OneWay, propertyChanged: (bindable, value, newValue) =>
                {
                    var control = (DownloadView)bindable;
                    control.DownloadedItemsCountSpan.Text = newValue.ToString();

                    // Runs after the span update, so the displayed count is already current when
                    // IsDownloadEnded may flip to true.
                    control.TryToEndDownload();                  
                });

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(DownloadView), "...",
                BindingMode.OneWay, propertyChanged: (bindable, value, newValue) =>
                {
                    var control = (DownloadView)bindable;
                    control.TitleTextSpan.Text = (string)newValue;
                });

        public static readonly BindableProperty ProgressPercentageProperty =
            BindableProperty.Create(nameof(ProgressPercentage), typeof(double), typeof(DownloadView), 00.00,
                BindingMode.OneWay, propertyChanged: (bindable, value, newValue) =>
                {
                    var control = (DownloadView)bindable;

                    // Both the progress bar update and the end check happen in
                    // OnDownloadProgressChanged.
                    control.OnDownloadProgressChanged((double)newValue);
                });

        public static readonly BindableProperty HasErrorsProperty =
            BindableProperty.Create(nameof(HasErrors), typeof(bool), typeof(DownloadView), false, BindingMode.OneWay,
                propertyChanged: (bindable, value, newValue) =>
                {
                    var control = (DownloadView)bindable;

                    control.OnErrorChanged((bool)newValue);
                });
        #endregion Dependency Properties

        #region Literal Properties

        #region Counters

        public int TotalItemsToDownloadCount
        {
            get { return (int)GetValue(TotalItemsToDownloadCountProperty); }
            set { SetValue(TotalItemsToDownloadCountProperty, value); }
        }

        public int DownloadedItemsCount
        {
            get { return (int)GetValue(DownloadedItemsCountProperty); }
            set { SetValue(DownloadedItemsCountProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        // Progression
        public double ProgressPercentage
        {
            get { return (double)GetValue(ProgressPercentageProperty); }
            set { SetValue(ProgressPercentageProperty, value); }
        }

        #endregion Counters

        #endregion Literal Properties

        #region IsDownloadEnded

        /// <summary>
        /// Backing field for IsDownloadEnded; this is a plain CLR property, not a bindable one, so
        /// only this class can set it.
        /// </summary>
        private bool _isDownloadEnded;

        public bool IsDownloadEnded
        {
            get { return _isDownloadEnded; }
            private set
            {
                // Skips equal values so PropertyChanged is raised only on a real change, not on
                // every progress tick after the end.
                if (value == _isDownloadEnded)
                    return;
                _isDownloadEnded = value;
                OnPropertyChanged(nameof(IsDownloadEnded));
            }
        }

        #endregion IsDownloadEnded

        #region State

        public bool HasErrors
        {
            get { return (bool)GetValue(HasErrorsProperty); }
            set { SetValue(HasErrorsProperty, value); }
        }

        #endregion State

        #region Constructors

        public DownloadView()
        {
            InitializeComponent();

            // Property-changed callbacks run only when a value changes, so the spans are seeded
            // here with the defaults 0, 0 and "...".
            DownloadedItemsCountSpan.Text = DownloadedItemsCount.ToString();
            ItemsToDownloadCountSpan.Text = TotalItemsToDownloadCount.ToString();
            TitleTextSpan.Text = Title.ToString();


        }

        #endregion Constructors

        // check if download ended, based on progress and item counts.

        internal bool CheckDownloadEnd()
        {
            var isDownloadEnd = false;
            // Needs exactly 100 percent and a downloaded count at least the total: 100 with 5 of 5
            // ends the download, while 100 with 4 of 5, or 99.9 with 5 of 5, does not.
            if (ProgressPercentage == 100 && DownloadedItemsCount >= TotalItemsToDownloadCount)
            {
                isDownloadEnd = true;
            }

            return isDownloadEnd;
        }

        internal void TryToEndDownload()
        {
            if (CheckDownloadEnd())
            {
                IsDownloadEnded = true;
            }
        }

        // ********************************* Events

        /// <summary>
        /// On Download changes, check download status
        /// </summary>
        internal void OnDownloadProgressChanged(double progressPercentage)
        {
            // For example, 45 becomes 0.45.
            var progressToDisplay = progressPercentage / 100; // 0.0 -> 1.0
            ProgressBar.Progress = progressToDisplay;

            // Progress reaching 100 before the last item is counted does not end the download; the
            // later DownloadedItemsCount change re-checks it.
            TryToEndDownload();
        }

        /// <summary>
        /// On Download end
        /// </summary>
        internal void OnDownloadEnd()
        {
            // Marks the download ended directly, without checking progress or counts.
            IsDownloadEnded = true;
        }

        private void OnErrorChanged(bool hasError)
        {
        }
    }
}
