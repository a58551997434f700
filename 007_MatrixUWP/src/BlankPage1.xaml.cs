/*
 * Code-behind for an empty XAML page that loads its markup and lets the page shrink to 20 by 20
 * units.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace Matrix.UWP
{
    public sealed partial class BlankPage1 : Page
    {
        public BlankPage1()
        {
            this.InitializeComponent();
            // These values are set after InitializeComponent, so they override any minimum size
            // given in the markup.
            this.MinWidth = 20.0;
            this.MinHeight = 20.0;
        }
    }
}
