using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Matrix.Shared.Interfaces
{
    /// <summary>
    /// Plugins are commands and disposables, so callers can bind them and release them.
    /// </summary>
    public interface IPlugin : IDisposable, ICommand
    {
        ICurrentStateService CurrentStateService { get; set; }

        string ID { get; set; }

        /// <summary>
        /// Orders plugins when several share one place.
        /// </summary>
        int ZIndex { get; set; }

        /// <summary>
        /// Called when the plugin is initialized on mount 
        /// </summary>
        void Init();

        void Update(object parameter);

        void Selected(params object[] parameters);

        void Unselected(params object[] parameters);

        /// <summary>
        /// Raised when a bound entity changes value inside the given view model.
        /// </summary>
        void ValueChanged(EntityBase entity, ViewModelBase vm);

        /// <summary>
        /// Applies a configuration object; its type depends on the plugin.
        /// </summary>
        Task RunConfig(object conf);

        /// <summary>
        /// Executes the plugin with the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter to pass to the plugin.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        Task Execute(object parameter);

        /// <summary>
        /// Executes the plugin for the cell, grid or view model that holds it.
        /// </summary>
        Task Execute(object parameter, object sender);
    }
}
