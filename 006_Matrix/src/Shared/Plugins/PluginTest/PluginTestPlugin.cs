/*
 * Single-instance test plugin configured by MyModel, with ID and ZIndex as plain properties.
 * CanExecute always returns true and the other methods are empty, except Execute. Execute indexes
 * its parameter at position 1 through dynamic binding and discards the element, so a parameter
 * that cannot be indexed there throws at runtime.
 */
using System;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;

namespace Matrix.Shared.Plugins.PluginTest
{
    [IstanceType(PluginIstanceType.Single, "Matrix.Shared.Plugins.PluginTest.MyModel")]
    public class PluginTestPlugin : PluginBase
    {
        public string ID { get; set; }
        public int ZIndex { get; set; }

        public event EventHandler ExecutionCompleted;
        public event EventHandler CanExecuteChanged;
        public Action<object> CloseEditor { get; set; }

        public bool CanExecute(
    object parameter) { return true; }
        public void Dispose() { }
        public void Execute(
            object parameters)
        { _ = ((dynamic)parameters)[1]; }

        public void Init() { }
        public void Selected(
            params object[] parameters) { }

        public void Unselected(
            params object[] parameters) { }

        public void Update(object parameter) { }

        public void ValueChanged(
            Models.EntityBase entity,
            ViewModels.ViewModelBase vm)
        { }

    }
}
