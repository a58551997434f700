/*
 * A popup page built from compiled XAML that serves as an IView, letting callers set its data
 * through Context and attach a close callback.
 */
using System;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Matrix.Helpers;
using Matrix.Shared.Services;
using Matrix.Shared.Interfaces;

using OllamaSharp;
using OllamaSharp.Models;
using Rg.Plugins.Popup.Pages;

using Matrix.View.Controls;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.DPrediction;
using Syncfusion.ListView.XForms;



namespace Matrix.View.Controls.IControls.DPrediction
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DPredictionEditor : PopupPage,  IView
    {
        /// <summary>
        /// This class only stores the callback.
        /// </summary>
        public Action OnCloseAction { get; set; }
        public DPredictionEditor()
        {
           
            InitializeComponent();

        }
        /// <summary>
        /// Context reads and writes BindingContext directly, so setting it rebinds the page's XAML
        /// bindings.
        /// </summary>
        public object Context { get => BindingContext; set => BindingContext = value; }
    }
}
