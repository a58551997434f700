/*
 * Builds folder paths under AppViewModel.Folder, either the current user's Profiles\<ID> folder or
 * the current database's Media\Images folder. The value picks one of these first, and a known
 * parameter then overrides that choice. ConvertBack builds paths the same way and ignores the
 * value's content, except that "Contacts" adds a ContactsImages subfolder. A null value and a null
 * parameter give an empty string.
 */
using Matrix.Shared.ViewModels;
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class ImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string res = string.Empty;
            string Folder = Path.Combine(AppViewModel.Folder);

            if (value != null)
            {


                // Both operands are typed object, so this is a reference comparison: only the
                // UserDB instance itself selects the profile folder.
                if (value == AppViewModel.App.UserDB)
                {
                    res= Path.Combine(Folder, "Profiles", AppViewModel.App.UserDB.Current.ID);
                }
                else
                {
                    res = Path.Combine(Folder,  AppViewModel.App.DBName, "Media", "Images");
                }

            }

            // An unrecognised parameter keeps the path chosen from the value.
            if (parameter != null)
            {
                string param = parameter.ToString();

                switch (param)
                {
                    case "Profile":
                        // When no user is current, "Profile" keeps the earlier result, while
                        // "Contacts" reads Current.ID without this check.
                        if (AppViewModel.App.UserDB.Current!=null)
                        {
                            res = Path.Combine(Folder, "Profiles", AppViewModel.App.UserDB.Current.ID);
                        }
                        break;
                    case "Contacts":
                        res = Path.Combine(Folder, "Profiles", AppViewModel.App.UserDB.Current.ID);
                        break;
                    case "DB":
                        res = Path.Combine(Folder,  AppViewModel.App.DBName, "Media", "Images");
                        break;
                }
            }

            return res;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The path is returned in place of converting the incoming value back.
            string res = string.Empty;
            string Folder = Path.Combine(AppViewModel.Folder);


            if (value != null)
            {
                if (value == AppViewModel.App.UserDB)
                {
                    res= Path.Combine(Folder, "Profiles", AppViewModel.App.UserDB.Current.ID);
                }
                else
                {
                    res = Path.Combine(Folder,  AppViewModel.App.DBName, "Media", "Images");
                }

            }

            if (parameter != null)
            {
                string param = parameter.ToString();

                switch (param)
                {
                    case "Profile":
                        if (AppViewModel.App.UserDB.Current != null)
                        {
                            res = Path.Combine(Folder, "Profiles", AppViewModel.App.UserDB.Current.ID);
                        }
                        break;
                    case "Contacts":
                        // Unlike Convert, "Contacts" points one level deeper, at the
                        // ContactsImages subfolder.
                        res = Path.Combine(Folder, "Profiles", AppViewModel.App.UserDB.Current.ID, "ContactsImages");
                        break;
                    case "DB":
                        res = Path.Combine(Folder,  AppViewModel.App.DBName, "Media", "Images");
                        break;
                }
            }

            return res;
        }
    }
}
