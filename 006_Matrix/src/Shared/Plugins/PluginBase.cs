using Autofac;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Text;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.DSymbolArea;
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
            Injector = DependencyService.Get<ItextInjector>();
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

        /// <summary>
        /// Hands an action the plugin does not handle itself to the controls subscribed to it: the
        /// message is the action's type (its value when it has none) and carries its value. The
        /// write-text action ("PushText") carries the text instead: the configured text, else the
        /// text and image of the current cell, as a symbol for the text bar and as text for the
        /// document editor; while no control has taken it (CanDoInjection still true), the text is
        /// typed through the injector, as letters are, into the writing bar or the search area.
        /// </summary>
        public virtual async Task RunConfig(object conf)
        {
            var action = (conf as ConfigBase)?.PluginWorkItemData;
            var message = string.IsNullOrWhiteSpace(action?.ActionType) ? action?.ActionValue : action.ActionType;
            if (message == "PushText")
            {
                var symbol = TextToPush(conf as TextConfiguration);
                if (symbol != null)
                {
                    MessagingCenter.Send<PluginBase, DSymbolItem>(this, message, symbol);
                    MessagingCenter.Send<PluginBase, string>(this, message, symbol.SymbolName);
                    if (CanDoInjection && Injector != null)
                        await Injector.Inject(symbol.SymbolName, message);
                }
            }
            else if (!string.IsNullOrWhiteSpace(message))
            {
                MessagingCenter.Send<PluginBase, string>(this, message, action.ActionValue);
            }
        }

        /// <summary>
        /// The configured text, else the text and image of the current cell's text content; null
        /// when there is neither.
        /// </summary>
        DSymbolItem TextToPush(TextConfiguration conf)
        {
            if (!string.IsNullOrEmpty(conf?.TextToPush))
                return new DSymbolItem(Guid.NewGuid().ToString(), conf.TextToPush);
            var content = CurrentStateService?.CurrentContent;
            if (content?.ContentType != "Matrix.View.Controls.IControls.TextImage.TextImage")
                return null;
            var textImage = JsonConvert.DeserializeObject<TextImageConf>(content.Value);
            return string.IsNullOrEmpty(textImage?.ContentText) ? null : new DSymbolItem(content.ID, textImage.ContentText, textImage.SourceImagePath);
        }

        /// <summary>
        /// Runs the plugin's own configuration, the class its IstanceType attribute names, as the
        /// other plugins run theirs.
        /// </summary>
        public virtual async Task Execute(object parameter)
        {
            var configurationType = (GetType().GetCustomAttributes(typeof(IstanceType), true).FirstOrDefault() as IstanceType)?.getConfigurationType();
            if (configurationType != null && CanRunConfig(parameter, configurationType.Split('.').Last()) && CurrentConfiguration != null)
                await RunConfig(CurrentConfiguration);
        }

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
        /// configurationType (the class name, looked up beside the plugin first, where a name
        /// ending in it counts: "EmailConfiguration" is DEmailConfiguration); the configuration is
        /// then read into CurrentConfiguration.
        /// </summary>
        protected bool CanRunConfig(object parameter, string configurationType)
        {
            CurrentConfiguration = null;
            var conf = (parameter as ExecutionPlugin)?.Configurations?.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c.Value));
            if (conf == null)
                return false;
            var types = GetType().Assembly.GetTypes();
            var type = types.FirstOrDefault(t => t.Namespace == GetType().Namespace && t.Name.EndsWith(configurationType))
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
