/*
 * Provides an extension that returns any ViewModelBase-derived view model unchanged, keeping its
 * static type.
 */
using Matrix.Shared.Models;

namespace Matrix.Shared.ViewModels
{
    public static class ExtensionSearchType
    {
        public static T ConvertViewModel<T>(this T viewModel) where T : ViewModelBase
        {
            return viewModel;
        }
    }
}
