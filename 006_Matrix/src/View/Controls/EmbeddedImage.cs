/*
 * Shows an image loaded from an assembly-embedded resource whose name is built from a short
 * string. Setting EmbeddedImageSource runs the property-changed callback, which adds the resource
 * prefix and passes the name to the loader. The loader sets Source and records the last successful
 * result in CurrentImageSource.
 */
using Xamarin.Forms;
using System;

namespace Matrix.View.Controls
{
    public class EmbeddedImage : Image
    {
        public static readonly BindableProperty EmbeddedImageSourceProperty
           = BindableProperty.Create(
               propertyName: "EmbeddedImageSource",
               returnType: typeof(string),
               declaringType: typeof(EmbeddedImage),
               defaultValue: default(string),
               defaultBindingMode: BindingMode.TwoWay,
               propertyChanged: (bindable, value, newValue) =>
               {
                   var control = (EmbeddedImage)bindable;
                   // The callback fires only when the stored value changes, so assigning the same
                   // string again does not reload the image.
                   control.SetSource(newValue?.ToString());
               });

        ImageSource _currentImageSource;
        public ImageSource CurrentImageSource
        {
            get { return _currentImageSource; }
            set
            {
                // A change notification is raised only when the reference differs, so loading the
                // identical source object again stays silent.
                if (_currentImageSource == value)
                {
                    return;
                }

                _currentImageSource = value;

                OnPropertyChanged("CurrentImageSource");
            }
        }

        public string EmbeddedImageSource
        {
            get => (string)GetValue(EmbeddedImageSourceProperty);
            set => SetValue(EmbeddedImageSourceProperty, value);
        }

        void SetSource(string path)
        {
            // For example, "logo.png" becomes the resource name
            // "Matrix.Resources.Images.logo.png".
            Source = EmbeddedImageLoader("Matrix.Resources.Images." + path);
        }

        ImageSource EmbeddedImageLoader(string embeddedImagePath)
        {
            ImageSource imageSource = null;

            try
            {
                if (!string.IsNullOrWhiteSpace(embeddedImagePath))
                {
                    imageSource = ImageSource.FromResource(embeddedImagePath);
                    CurrentImageSource = imageSource;
                }
            }
            catch (Exception)
            {
            }
            // If the load throws, the exception is discarded, null is returned so Source is
            // cleared, and CurrentImageSource keeps its previous value.
            return imageSource;
        }
    }
}
