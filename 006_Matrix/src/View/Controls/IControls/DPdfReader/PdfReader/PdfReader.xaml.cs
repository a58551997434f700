/*
 * Grid that hosts whatever view renders a PDF. It has an auto-sized top row and a star-sized
 * bottom row. Assigning PdfDisplayingView swaps the child shown in the bottom row by removing the
 * old view and adding the new one. Dispose empties the grid and disposes a PdfReaderViewModel
 * binding context.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Extensions;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Events;
using SkiaSharp;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Controls.IControls.DPdfReader.PdfReader
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [EditorIControl(null, typeof(Matrix.View.Controls.IControls.DPdfReader.PdfReader.PdfReaderConfiguration), typeof(Matrix.View.Controls.IControls.DPdfReader.PdfReader.PdfReaderViewModel)
    , 2)]
    [Shared.Models.Description("it-IT", "Visualizza un controllo browser per la navigazione"), Shared.Models.Description("us-US", "Shows a browser control")]
    public partial class PdfReader : Grid, IControl, IPlayerIControl
    {

        private Xamarin.Forms.View _pdfDisplayingView;
        public Xamarin.Forms.View PdfDisplayingView
        {
            get => _pdfDisplayingView;
            set
            {
                Xamarin.Forms.View oldValue = _pdfDisplayingView;
                // Reference equality, so assigning the view that is already shown neither removes
                // nor re-adds it.
                if (_pdfDisplayingView == value)
                {
                    return;
                }

                _pdfDisplayingView = value;
                OnPdfDisplayingViewChanged(oldValue, value);
            }
        }
        public string Binder { get; set; }

        public string Binder1 { get; set; }

        public string Binder2 { get; set; }

        public string Binder3 { get; set; }

        public string Binder4 { get; set; }

        public object Value { get; set; }
        public object ControlImage { get; set; }
        public object Context { get; set; }

        public PdfReader()
        {
            InitializeComponent();
            // Not awaited, but its body runs synchronously, so both rows exist when the
            // constructor returns.
            InitAsync();

        }


        public async Task InitAsync()
        {
            // With Auto sizing the 80 is ignored and the row takes the height of its content.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Auto) });
            // As the only star row it takes all remaining height, so the 80 factor has no effect.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });

            RowSpacing = 0;


        }

        protected void OnPdfDisplayingViewChanged(Xamarin.Forms.View oldValue, Xamarin.Forms.View newValue)
        {
            if (oldValue != null)
            {
                Children.Remove(oldValue);
            }

            if (newValue != null)
            {
                // The new view goes in column 0, row 1, below the auto-sized top row.
                Children.Add(newValue, 0, 1);
            }
        }

        public void Dispose()
        {
            // Clearing first leaves nothing for the Remove call that the setter makes next.
            // Setting the property to null resets the field, so the same view can be assigned
            // again later.
            Children.Clear();
            PdfDisplayingView = null;

            if (BindingContext is PdfReaderViewModel)
            {
                (BindingContext as PdfReaderViewModel).Dispose();
            }
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void Focus()
        {

        }
    }
}
