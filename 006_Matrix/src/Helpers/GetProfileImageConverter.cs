/*
 * Turns a bound value into an ImageSource by building a file path under AppViewModel.Folder. With
 * a parameter, the value is read as a path string: "TextImage" and "Contacts" each choose a root
 * folder. Without a parameter, the value must be an EntityBase, and its PreviewImage decides the
 * source. Three fixed names come from embedded resources, symbol-library paths are rebuilt from
 * their last two segments, and other images resolve through the entity's concrete type. Any case
 * that no branch handles returns null.
 */
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class GetProfileImageConverter : IValueConverter
    {
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            ImageSource imageSource = null;
            // Path.Combine given a single part returns that part unchanged, so Folder is just the
            // app root folder.
            string Folder = Path.Combine(AppViewModel.Folder);


            if (parameter != null)
            {
                string identifier = parameter.ToString();

                // An identifier other than these two leaves imageSource null.
                switch (identifier)
                {
                    case "TextImage":
                        if (value.ToString().Contains("\\Arasac") || value.ToString().Contains("\\Widgit") || value.ToString().Contains("\\CustomSymbols"))
                        {
                            // Stripping the leading backslashes keeps Path.Combine from treating
                            // the second part as rooted on Windows and dropping Folder;
                            // "\Widgit\x\a.png" becomes Folder combined with "Widgit\x\a.png".
                            string relativePath = value.ToString().TrimStart('\\');
                            imageSource = ImageSource.FromFile(Path.Combine(Folder, relativePath));
                        }
                        else
                        {
                            // Any other name is looked up in the Media\Images folder of the
                            // current database, AppViewModel.App.DBName.
                            imageSource = ImageSource.FromFile(Path.Combine(Folder, AppViewModel.App.DBName, "Media", "Images", value?.ToString()));
                        }
                        break;
                    case "Contacts":
                        if (value.ToString().Contains("UtenteN"))
                        {
                            // This uses ImageSource's implicit conversion from string, so the
                            // value is passed on as given rather than being joined to Folder.
                            imageSource= (ImageSource)value.ToString();
                        }
                        else
                        {
                            imageSource= ImageSource.FromFile(Path.Combine(Folder, value.ToString()));
                        }
                        break;
                }

            }
            else
            {
                // With no parameter, a string value gives null; any other type must derive from
                // EntityBase or this cast throws.
                if (value != null && value.GetType() != typeof(string))
                {
                    EntityBase item = (EntityBase)value;
                    // These three exact names are resolved by EmbeddedImageConverter rather than
                    // from disk.
                    if (item.PreviewImage == "AutoUserPreview.png" || item.PreviewImage == "AutoStructurePreview.png" || item.PreviewImage == "AutoGridPreview.jpg")
                    {
                        EmbeddedImageConverter conv = new EmbeddedImageConverter();
                        imageSource = (ImageSource)conv.Convert((item.PreviewImage).ToString(), targetType, null, null);
                    }
                    else if (!string.IsNullOrEmpty(item.PreviewImage))
                    {
                        if (item.PreviewImage.Contains("Arasac"))
                        {
                            var filename = Path.GetFileName(item.PreviewImage);
                            // Only the last two backslash-separated segments are used;
                            // "...\Arasac\animals\cat.png" becomes Folder\Arasac\animals\cat.png,
                            // and any prefix before them is discarded.
                            string[] split = item.PreviewImage.Split('\\');
                            int size = split.Count();
                            string folder = split[size - 2];
                            imageSource = ImageSource.FromFile(Path.Combine(Folder, "Arasac", folder, filename.ToString()));

                        }
                        else if (item.PreviewImage.Contains("Widgit"))
                        {
                            var filename = Path.GetFileName(item.PreviewImage);
                            string[] split = item.PreviewImage.Split('\\');
                            int size = split.Count();
                            string folder = split[size - 2];
                            imageSource = ImageSource.FromFile(Path.Combine(Folder, "Widgit", folder, filename.ToString()));

                        }
                        else if (item.PreviewImage.Contains("CustomSymbols"))
                        {
                            // Custom symbol paths are used as they stand, without joining Folder.
                            imageSource = ImageSource.FromFile(item.PreviewImage);
                        }
                        else
                        {
                            try
                            {
                                // The switch matches full type names, so other EntityBase types
                                // leave imageSource null, and any exception inside the try also
                                // leaves it null.
                                string typeName = value.GetType().ToString();

                                switch (typeName)
                                {
                                    case "Matrix.Shared.Models.User":
                                        // User previews live in a per-user folder, Profiles\<ID>.
                                        imageSource = ImageSource.FromFile(Path.Combine(Folder, "Profiles", ((User)value).ID, ((User)value).PreviewImage));
                                        break;
                                    case "Matrix.Shared.Models.StructureSet":
                                        // A StructureSet uses its own DBName here, not the app's
                                        // current DBName as in "TextImage".
                                        imageSource = ImageSource.FromFile(Path.Combine(Folder,  ((StructureSet)value).DBName, "Media", "Images", item.PreviewImage.ToString()));
                                        break;
                                }
                            }
                            catch { }
                        }
                    }
                }
            }

            return imageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
