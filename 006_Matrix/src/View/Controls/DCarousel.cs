/*
 * Extends the Syncfusion carousel with a two-way SelectedItem kept in step with SelectedIndex, and
 * sizes itself from its own width and height on every size change. Syncing starts only once
 * SelectedItem is set while ItemsSource is non-null, since that is where the SelectionChanged
 * handler gets attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.SfCarousel.XForms;
using Xamarin.Forms;

using SelectionChangedEventArgs = Syncfusion.SfCarousel.XForms.SelectionChangedEventArgs;
namespace Matrix.View.Controls
{
    public class DCarousel : SfCarousel
    {
        public DCarousel()
        {
            SizeChanged += ResizeElements;
        }

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(DCarousel), null,
                propertyChanged: (bindable, value, newValue) =>
                {
                    DCarousel carousel = (DCarousel) bindable;
                    if (carousel.ItemsSource != null)
                    {
                        var dataSource = carousel.ItemsSource as IList;
                        // Removing before adding keeps one subscription however often the item
                        // changes.
                        carousel.SelectionChanged -= Carousel_SelectionChanged;
                        carousel.SelectionChanged += Carousel_SelectionChanged;
                        // IndexOf gives -1 for an item not in the list; a source that is not an
                        // IList always gives 0.
                        int index = dataSource != null ? dataSource.IndexOf(newValue) : 0;
                        carousel.SelectedIndex = index;
                        carousel.SelectedItem = newValue;
                    }
                },
                defaultBindingMode: BindingMode.TwoWay);

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        
        private static void Carousel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DCarousel carousel = (DCarousel) sender;
            // Maps the chosen index back to its item so the two-way binding sees the user's
            // choice.
            carousel.SelectedItem = carousel.ItemsSource.Cast<object>().ElementAt(e.SelectedIndex);
        }

        //Onizlerin yüksekliginin ve genişliginin ana sayfanin ekran boyutlarina göre ayarlandiginin kisim
        private void ResizeElements(object sender, EventArgs e)
        {
            //Width, Height, ItemWidth oranlarindan dolayi bu denklemler ve degisiklikler yapildi
            var ayrac = (10.0 * Width) / 16;
            // Width 320 gives ayrac 200, so HeightRequest is 200 plus 40, which is 240.
            HeightRequest = (int) ayrac + ((int) (ayrac * 20) / 100);
            
            var ayrac2 =(16.0 * Height) / 10;
            // Height 240 gives ayrac2 384, so ItemWidth is 384 minus 76, which is 308.
            ItemWidth = (int) ayrac2 - ((int) (ayrac2 * 20) / 100);
        }
    }
}
