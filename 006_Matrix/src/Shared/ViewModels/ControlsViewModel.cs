/*
 * Lists control descriptions through ViewModelBase and defines IControlInfoItem, a key and value
 * pair that displays as its key. CanSave returns false for every item, so this view model never
 * reports anything as savable.
 */
using Matrix.Shared.Models;
using System;

namespace Matrix.Shared.ViewModels
{
    public class IControlInfoItem : IControlInfo
    {
        public string Key { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Returning Key makes lists and pickers that call ToString show the key instead of the
        /// type name.
        /// </summary>
        public override string ToString()
        {
            return Key;
        }
    }

    public class ControlsViewModel : ViewModelBase<IControlInfo>
    {

        public ControlsViewModel()
        {
        }

        public ControlsViewModel(System.Linq.Expressions.Expression<Func<IControlInfo, bool>> query = null,
            Includes<IControlInfo> Includes = null, bool NoSetCurrent = true)
            : base(query, Includes, NoSetCurrent)
        {
        }

        public ControlsViewModel(ViewModelBase<IControlInfo> ViewModel)
            : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
        }

        public override bool CanSave(object item = null)
        {
            return false;
        }
    }
}
