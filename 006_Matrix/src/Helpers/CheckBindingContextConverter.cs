/*
 * Tells a binding whether its value is the very same object as one of the app's shared view
 * models, chosen by the converter parameter. Because value is typed as object, == compares
 * references, so an equal copy gives false. The shared objects are read from AppViewModel.App, and
 * the current user contact is resolved from the Autofac container on each call.
 */
using Autofac;
using Matrix.Shared.Utility.IControls;
using Matrix.Shared.ViewModels;
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.Helpers
{
    internal class CheckBindingContextConverter : IValueConverter
    {
        ///<summary>
        /// Verifica che il presunto binding contenga veramente l'elemento. Parameter determina quale verifica andare a fare
        ///</summary>        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;

            if (value == null)
                return result;


            // The parameter must be non-null because ToString is called on it; its string picks
            // the check, and any unknown name leaves false.
            switch (parameter.ToString())
            {
                case "UserDB":

                    if (value == AppViewModel.App.UserDB)
                        result = true;

                    break;

                case "UserContact":

                    // Resolves ICurrentStateService from App.Container on every conversion and
                    // compares the value with the contact held in its current user settings.
                    if (value == App.Container.Resolve<Shared.Interfaces.Services.ICurrentStateService>().CurrentUserSettings.CurrentUserContact)
                        result = true;

                    break;

                case "DBConfig":

                    if (value == AppViewModel.App.UserDB.VMDBConfiguration)
                        result = true;

                    break;

                case "VMGrids":

                    // StructureViewModel may be null, and in that case these checks give false
                    // instead of reading its members.
                    if (AppViewModel.App.StructureViewModel != null && value == AppViewModel.App.StructureViewModel.VMGrids)
                        result = true;

                    break;

                case "VMCellContainers":

                    if (AppViewModel.App.StructureViewModel != null && value == AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers)
                        result = true;

                    break;

                // Primaries is true for any of four objects: the user DB, its configuration, the
                // structure view model or its grids. For example, passing
                // StructureViewModel.VMGrids yields true.
                case "Primaries":

                    if (value == AppViewModel.App.UserDB || value == AppViewModel.App.UserDB.VMDBConfiguration)
                    {
                        result = true;
                    }
                    else if (AppViewModel.App.StructureViewModel != null &&
                        value == AppViewModel.App.StructureViewModel)
                    {
                        result = true;
                    }
                    else if (AppViewModel.App.StructureViewModel != null &&
                        value == AppViewModel.App.StructureViewModel.VMGrids)
                    {
                        result = true;
                    }

                    break;

                default:
                    break;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
