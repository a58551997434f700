/*
 * A grid-based slideshow control whose PhotoSlideViewModel arrives as its BindingContext. Dispose
 * disposes that view model when one is present.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Controls.IControls.PhotoSlide
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Description("it-IT", "Presentazione foto utente")]
    [Description("us-US", "User's pictures slideshow")]
    [EditorIControl(typeof(PhotoSlideEditor), typeof(PhotoSlideConf), typeof(PhotoSlideViewModel), orderingIndex: 1)]
    public partial class PhotoSlide : Grid, IControl, IDisposable, IPlayerIControl
    {
        public PhotoSlide()
        {
            InitializeComponent();
            InitAsync();
        }

        /// <summary>
        /// The explicit IPlayerIControl property forwards to the Grid's own BindingContext. Setting
        /// it through the interface therefore raises the same binding-context change as setting it
        /// directly.
        /// </summary>
        object IPlayerIControl.BindingContext
        {
            get { return base.BindingContext; }
            set { base.BindingContext = value; }
        }

        public void Dispose()
        {
            if (BindingContext is PhotoSlideViewModel viewModel)
            {
                viewModel.Dispose();
                viewModel = null;
            }
        }

        void IControl.Focus()
        {
        }

        public async Task InitAsync()
        {
        }
    }
}
