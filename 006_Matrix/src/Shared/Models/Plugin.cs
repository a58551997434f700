using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using MimeKit;
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.ComponentModel;

using System.ComponentModel.DataAnnotations.Schema;


namespace Matrix.Shared.Models
{
    /// <summary>
    /// Represent plugin that can be executed and have a configuration
    /// Name of material is the name of the plugins inside the Assembly
    /// </summary>
    /// <seealso cref="Models.EntityBase" />
    public class Plugin : EntityBase
    {
        private PluginIstanceType _PluginIstanceType;

        private PluginExecutionType _ExecutionType;


        #region ProprietyChanged Properties

        /// <summary>
        /// Gets or sets the type of the plugin istance.
        /// </summary>
        /// <value>
        /// The type of the plugins istance.
        /// </value>
        public PluginIstanceType PluginIstanceType
        {
            get
            {
                return _PluginIstanceType;
            }
            set
            {
                if (_PluginIstanceType != value)
                {
                    PluginIstanceType old = _PluginIstanceType;
                    _PluginIstanceType = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// The backing field _ConfigurationType is declared further down the class.
        /// </summary>
        public string ConfigurationType
        {
            get
            {
                return this._ConfigurationType;

            }
            set
            {
                if (this._ConfigurationType != value)
                {
                    string old = this._ConfigurationType;
                    this._ConfigurationType = value;
                    this.OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Gets the type of the execution.
        /// </summary>
        /// <value>
        /// The type of the execution.
        /// </value>
        public PluginExecutionType ExecutionType
        {
            get
            {
                return _ExecutionType;
            }
            set
            {
                if (_ExecutionType != value)
                {
                    PluginExecutionType old = _ExecutionType;
                    _ExecutionType = value;
                    OnPropertyChanged(old);
                }
            }
        }
        #endregion ProprietyChanged Properties

        #region NotMapped    

        /// <summary>
        /// Runtime-only values below are not stored in the database.
        /// </summary>
        [NotMapped]
        public string IDExecution { get; set; }

        /// <summary>
        /// attiva l'evento che indica se l'esecuzione è terminata
        /// </summary>
        public event EventHandler CanExecuteChanged;

        [NotMapped]
        public Action<object> CloseEditor { get; set; }

        [NotMapped]
        public string PluginName { get; set; }
        #endregion NotMapped

        public event EventHandler ExecutionCompleted;

        private string _ConfigurationType;
        /// <summary>
        /// Initializes a new instance of the <see cref="Plugin"/> class.
        /// </summary>
        public Plugin()
        {
        }
        #region Methods
        /// <summary>
        /// Istanzia il plugin
        /// </summary>
        public virtual void Init()
        {

        }

        public virtual void Update(object parameter)
        {

        }

        /// <summary>
        /// Determina se il plugin può essere eseguito
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Esegue il plugin 
        /// </summary>
        /// <param name="parameter"></param>
        public virtual void Execute(object parameter)
        {

        }

        /// <summary>
        /// Selezionato quando è all'interno dell'editor
        /// </summary>
        /// <param name="parameters"></param>
        public void Selected(params object[] parameters)
        {

        }

        /// <summary>
        /// Deselezionato quando è all'interno dell'editor
        /// </summary>
        /// <param name="parameters"></param>
        public void Unselected(params object[] parameters)
        {

        }

        public void ValueChanged(EntityBase entity, ViewModelBase vm)
        {

        }

        public Task RunConfig(object conf)
        {
            return Task.CompletedTask;
        }
        #endregion Methods

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // A plugin is shown by its Name, which CheckPlugins sets to the type's full name.
            return Name;
        }

        /// <summary>
        /// Checks the plugins.
        /// </summary>
        public static async void CheckPlugins()
        {
            var pluginRepository = App.Container.Resolve<IGenericRepository<Plugin>>();

            try
            {
                // Scans only the assembly that defines Plugin; plugin types in other assemblies
                // are never registered.
                Type[] t = Assembly.GetAssembly(typeof(Plugin)).GetTypes();
                foreach (Type plugin in t)

                    if (plugin.GetInterfaces().Contains(typeof(IPlugin)) && plugin != typeof(Plugin))
                    {

                        // Defaults used when no IstanceType attribute is present. IstanceType
                        // allows several per class, and the last one seen wins.
                        PluginIstanceType istanceType = PluginIstanceType.Single;

                        string confType = "string";

                        //per ogni attributo
                        foreach (var attr in Attribute.GetCustomAttributes(plugin))
                        {
                            //trovo l'attributo che contiene le info se è singolo istanza oppure no
                            if (attr is IstanceType)
                            {
                                var istance = (IstanceType)attr;

                                istanceType = istance.getType();
                                confType = istance.getConfigurationType();
                            }
                        }

                        // The full type name is both the lookup key and the basis of the ID; for a
                        // type named A.B the row gets ID "PL_A.B".
                        string name = plugin.FullName;
                        // Inserts only names not already stored, so existing rows keep their old
                        // instance and configuration type even when the attribute changes.
                        if (!await pluginRepository.AnyAsync(a => a.Name == name))
                        {
                            Plugin p = new Plugin()
                            {
                                ID = $"PL_{name}",
                                Name = name,
                                PluginIstanceType = istanceType,
                                ConfigurationType = confType
                            };

                            await pluginRepository.InsertAsync(p);
                        }
                    }
            }
            catch { }
        }

    }

}
