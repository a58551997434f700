// Stand-in for the UWP XAML compiler's output (App.g.i.cs, BlankPage1.g.i.cs): InitializeComponent loads the markup through
// Application.LoadComponent (which reads nothing here) and creates the named elements.
using System;
using Windows.UI.Xaml.Controls;

namespace Matrix.UWP
{
    partial class App
    {
        void InitializeComponent() => LoadComponent(this, new Uri("ms-appx:///App.xaml"));
    }

    partial class BlankPage1
    {
        Grid MainGrid;

        void InitializeComponent()
        {
            Windows.UI.Xaml.Application.LoadComponent(this, new Uri("ms-appx:///BlankPage1.xaml"));
            Content = MainGrid = new Grid();
        }
    }
}
