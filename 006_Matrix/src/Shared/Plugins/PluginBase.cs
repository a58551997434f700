using Autofac;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Matrix.Shared.Plugins
{
    /// <summary>
    /// Base of the cell and grid plugins: reads the execution plugin's saved configuration into
    /// CurrentConfiguration before a run.
    /// </summary>
    public abstract class PluginBase : IPlugin
    {
        public ICurrentStateService CurrentStateService { get; set; }

        public string ID { get; set; }

        public int ZIndex { get; set; }

        /// <summary>
        /// The configuration read by the last CanRunConfig call.
        /// </summary>
        public object CurrentConfiguration { get; protected set; }

        /// <summary>
        /// The cell, grid or view model the plugin was last executed for.
        /// </summary>
        public object ParentCallingEntity { get; set; }

        /// <summary>
        /// Whether the next action may inject text or keys into the target window.
        /// </summary>
        public bool CanDoInjection { get; set; } = true;

        protected ItextInjector Injector { get; set; }

        public event EventHandler CanExecuteChanged;

        protected PluginBase()
        {
            CurrentStateService = App.Container?.Resolve<ICurrentStateService>();
        }

        public virtual void Init()
        {
        }

        public virtual void Update(object parameter)
        {
        }

        public virtual void Selected(params object[] parameters)
        {
        }

        public virtual void Unselected(params object[] parameters)
        {
        }

        public virtual void ValueChanged(EntityBase entity, ViewModelBase vm)
        {
        }

        public virtual Task RunConfig(object conf) => Task.CompletedTask;

        public virtual Task Execute(object parameter) => Task.CompletedTask;

        /// <summary>
        /// Runs the plugin for the execution plugin given, on behalf of the cell, grid or view
        /// model that holds it.
        /// </summary>
        public virtual Task Execute(object parameter, object sender)
        {
            ParentCallingEntity = sender;
            return Execute(parameter);
        }

        public virtual bool CanExecute(object parameter) => true;

        void System.Windows.Input.ICommand.Execute(object parameter) => Execute(parameter);

        /// <summary>
        /// True when the parameter is an execution plugin whose configuration holds a
        /// configurationType (the class name, looked up beside the plugin first); the
        /// configuration is then read into CurrentConfiguration.
        /// </summary>
        protected bool CanRunConfig(object parameter, string configurationType)
        {
            CurrentConfiguration = null;
            var conf = (parameter as ExecutionPlugin)?.Configurations?.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c.Value));
            if (conf == null)
                return false;
            var types = GetType().Assembly.GetTypes();
            var type = types.FirstOrDefault(t => t.FullName == GetType().Namespace + "." + configurationType)
                ?? types.FirstOrDefault(t => t.Name == configurationType);
            if (type == null)
                return false;
            CurrentConfiguration = JsonConvert.DeserializeObject(conf.Value, type);
            return CurrentConfiguration != null;
        }

        /// <summary>
        /// Hands an action to the controls subscribed to it by name.
        /// </summary>
        protected Task SendMessage(string message)
        {
            MessagingCenter.Send(this, message);
            return Task.CompletedTask;
        }

        protected void SendMessageToFocus() => MessagingCenter.Send(this, "SetFocus");

        public virtual void Dispose()
        {
        }
    }
}
