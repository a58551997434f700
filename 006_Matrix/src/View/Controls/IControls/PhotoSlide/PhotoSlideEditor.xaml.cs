/*
 * Code-behind for the slideshow's editor page, named in PhotoSlide's EditorIControl attribute. It
 * only loads the compiled XAML.
 */
using Matrix.Shared.Plugins;
using Newtonsoft.Json;
using PCLStorage;
using System.ComponentModel.DataAnnotations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.PhotoSlide
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PhotoSlideEditor : ContentPage
	{
		public PhotoSlideEditor()
		{
			InitializeComponent();
		}
	}
}
