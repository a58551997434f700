/*
 * Declares only a delegate that passes a sender and a current value typed as object.
 */
using Matrix.Shared.ViewModels;
using Matrix.Shared.Models;
using Matrix.Shared.Utility.Events;


namespace Matrix.Shared.Plugins
{
    public delegate void CurrentValuePropertyChanged(object sender, object CurrentValue);
}
