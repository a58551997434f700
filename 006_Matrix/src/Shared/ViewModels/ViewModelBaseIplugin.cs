/*
 * Extends the generic view model with per-entity plugin execution, keyboard shortcuts and
 * switch-style scanning over a list of entities. Load fills Items from the repository or from
 * local entities and selects the first; each change of Current reloads VMExecutionPlugin with the
 * plugins tied to that entity's ID, and ExecutePlugin runs them in order while eye-tracker cursor
 * positioning is paused. The scan methods move Current by ZIndex value through
 * ManualCurrentChange, on a timer or synchronously in row or column order, sharing IndexStart as
 * their position. The key-press delegate and MultipleSelection are static, so every instance with
 * the same T shares them.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using Matrix.Shared.Utility;
using System.Linq;
using Autofac;
using Matrix.Shared.Models;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Enums;
using Matrix.Shared.Plugins;
using Matrix.DataAccess;
using System.Linq.Expressions;
using Xamarin.Forms;
using System.Timers;



namespace Matrix.Shared.ViewModels
{
    using Plugin = Matrix.Shared.Models.Plugin;

    /// <summary>
    /// Adds plugin, shortcut and scan handling on top of ViewModelBase for any EntityBase type with
    /// a parameterless constructor.
    /// </summary>
    public class ViewModelBaseIplugin<T> : ViewModelBase<T> where T : EntityBase, new()
    {
        /// <summary>
        /// Resolved from the Autofac container in each constructor and used by Load and DeleteItem.
        /// </summary>
        private IGenericRepository<T> repository;
        public static event ItemPropertyChangeDelegate OnItemPropertyChanged;
        /// <summary>
        /// Static storage behind OnKeypress; C# keeps one copy per closed generic type, so all view
        /// models of the same T share these handlers.
        /// </summary>
        private static KeyPressEventHandler keyPressEventHandler;
        private bool _executing;

        private ConfigBase ConfigBaseInstance { get; set; }

        private ExecutionPluginViewModel _vmExecutionPlugin;
        public ExecutionPluginViewModel VMExecutionPlugin
        {
            get
            {
                return _vmExecutionPlugin;
            }
            set
            {
                var oldValue = _vmExecutionPlugin;
                // Compared by reference, so only a different instance triggers the change
                // notification, which also receives the previous value.
                if ((object)_vmExecutionPlugin != value)
                {
                    _vmExecutionPlugin = value;
                    OnPropertyChanged(oldValue, "VMExecutionPlugin");
                }
            }
        }

        /// <summary>
        /// Shared by all instances of the same T; when true, DeleteItem also deletes every entity
        /// marked IsEntitySelected.
        /// </summary>
        public static bool MultipleSelection { get; set; }

        private Command _ExecutePluginCommand;
        public Command ExecutePluginCommand
        {
            get
            {
                return _ExecutePluginCommand;
            }
            set
            {
                var oldValue = _ExecutePluginCommand;
                if ((object)_ExecutePluginCommand != value)
                {
                    _ExecutePluginCommand = value;
                    OnPropertyChanged(oldValue, "ExecutePluginCommand");
                }
            }
        }

        private ExecutionPlugin _CurrentExecutionPlugin;
        public ExecutionPlugin CurrentExecutionPlugin
        {
            get
            {
                return _CurrentExecutionPlugin;
            }
            set
            {
                var oldValue = _CurrentExecutionPlugin;
                if ((object)_CurrentExecutionPlugin != value)
                {
                    _CurrentExecutionPlugin = value;
                    OnPropertyChanged(oldValue, "CurrentExecutionPlugin");
                }
            }
        }

        /// <summary>
        /// Adding a handler on any instance adds it to the shared static delegate, so it stays
        /// attached after this instance is gone until it is removed.
        /// </summary>
        public event KeyPressEventHandler OnKeypress
        {
            add
            {
                keyPressEventHandler += value;
            }
            remove
            {
                keyPressEventHandler -= value;
            }
        }

        public ViewModelBaseIplugin(Expression<System.Func<T, bool>> Query = null, Includes<T> Includes = null, bool NoSetCurrent = false) 
            : base (Query, Includes, NoSetCurrent)
        {
            // The base receives the query, includes and NoSetCurrent flag, and the repository is
            // resolved afterwards.
            repository = App.Container.Resolve<IGenericRepository<T>>();
        }

        public ViewModelBaseIplugin(ViewModelBase<T> ViewModel) 
            : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
            // The chained constructor has already resolved the repository; this resolves it a
            // second time.
            repository = App.Container.Resolve<IGenericRepository<T>>();
        }

        public ViewModelBaseIplugin() 
        {
            repository = App.Container.Resolve<IGenericRepository<T>>();
        }



        public override void Init()
        {
            // Starts with a query matching nothing; OnCurrentChange later replaces it with the
            // current entity's ID. It must exist before any Current is set, because
            // OnCurrentChange dereferences it.
            VMExecutionPlugin = new ExecutionPluginViewModel(x => false, new Includes<ExecutionPlugin>(ex => ex.Configurations, pl => pl.Plugin), NoSetCurrent);
            
            // Each Init call adds one more handler to the shared static delegate.
            OnKeypress += (a, b) =>
            {
                if(keyPressEventHandler != null)
                Shortcuts("FunctionButton", "Button");
            };
            
            base.Init();
        }

        public override void InitStaticCommands()
        {
            this.ExecutePluginCommand = null;
            // Rebuilt on each call; the command forwards its parameter to ExecutePlugin, with
            // CanExecutePlugin deciding availability.
            this.ExecutePluginCommand = new Command(item => this.ExecutePlugin(item), item => this.CanExecutePlugin(item));

            base.InitStaticCommands();
        }

        #region CRUD

        /// <summary>
        /// Async void, so callers cannot await it; OnCompleted, called with this view model, is the
        /// only completion signal. A non-null item must be an Expression&lt;Func&lt;T, bool&gt;&gt;
        /// or the cast throws.
        /// </summary>
        public override async void Load(object item = null, System.Action<object> OnCompleted = null)
        {
            var Query = (item != null ? (Expression<Func<T, bool>>)item : this.Query);
            if (Items != null) Items.Dispose();

            // The same query runs against the repository and, in memory, against the local
            // entities.
            List<T> a = (await repository.SearchAsync(Query)).ToList();
            List<T> b = App.Container.Resolve<IGenericRepository<T>>().GetLocalEntities().ToList().AsQueryable().Where(Query).ToList();
            // Whichever list is longer wins, and on a tie the local list is kept: 5 remote vs 3
            // local uses remote, 3 vs 3 uses local.
            List<T> items = a.Count > b.Count ? a : b;

            // Items are ordered by ZIndex, the value the scan methods later look up.
            Items = new TableSource<T>(items.OrderBy(i => i.ZIndex)) 
                { ItemPropertyChanged = (T entity, string propertyName) => 
                    {
                        OnItemPropertyChange(entity, propertyName);
                    }
                };

            // The first item becomes Current unless NoSetCurrent, which in turn loads its plugins
            // through OnCurrentChange.
            if (this.Items.Any() && !NoSetCurrent)
                Current = Items.FirstOrDefault();

            if (OnCompleted != null)
                OnCompleted(this);
        }

        /// <summary>
        /// Removes the given entity, or Current when item is null, from Items and then deletes it
        /// by ID. Any exception in either step is swallowed, and if Remove throws the repository
        /// delete is not attempted.
        /// </summary>
        public override async void DeleteItem(object item = null)
        {
            var entityToRemove = item != null ? (T)item : Current;

            try
            {
                Items.Remove(entityToRemove);
                await repository.DeleteAsync(entityToRemove.ID);
            }
            catch (System.Exception) { }

            // In multi-selection mode every remaining entity flagged IsEntitySelected is also
            // passed to the base Delete.
            if (MultipleSelection)
            {
                foreach (T entity in Items)
                {
                    if (entity.IsEntitySelected)
                    {
                        base.Delete(entity);
                    }
                }
            }
        }

        /// <summary>
        /// Always true here; overriding types can restrict when the plugin command runs.
        /// </summary>
        public virtual bool CanExecutePlugin(object item = null)
        {
            return true;
        }

        /// <summary>
        /// Runs every plugin attached to Current one after another, awaiting each before the next.
        /// Nothing happens when Current is null or no plugins are loaded for it.
        /// </summary>
        public virtual async void ExecutePlugin(object item = null)
        {
            if (Current == null)
            {
                return;
            }

            var pluginRepository = App.Container.Resolve<IGenericRepository<Plugin>>();

            if (VMExecutionPlugin.Items.Count() > 0)
            {
                // Eye-tracker cursor positioning is switched off while plugins run and switched
                // back on from the finally block, even if a plugin throws.
                ConsoleLinker.Instance.SetEyetrackerSetCursorPos(false);
                try
                {
                // ToList takes a snapshot, so the loop is unaffected if the plugin list changes
                // while a plugin is awaited.
                foreach (var pl in VMExecutionPlugin.Items.ToList())
                {
                    VMExecutionPlugin.Current = pl;
                    // When the navigation property was not loaded, the plugin is fetched by
                    // Plugin_ID; SingleOrDefault yields null on no match and throws on more than
                    // one.
                    if (pl.Plugin == null)
                        pl.Plugin = (await pluginRepository.SearchAsync(p => p.ID == pl.Plugin_ID)).SingleOrDefault();

                    var plObj = pl.Plugin?.GetObject(pl.ID);

                    if (plObj != null)
                    {
                        // Plugins whose CanExecute returns false are skipped silently, and this
                        // view model is passed to Execute as context.
                        if(plObj.CanExecute(pl))
                        await plObj.Execute(pl, this);
                    }
                }
                }
                finally
                {
                MoveAgainTheCursor();
                }
            }
        }

        /// <summary>
        /// Async void and not awaited by the finally block, so cursor positioning resumes about 100
        /// ms after the plugins have finished.
        /// </summary>
        private async void MoveAgainTheCursor()
        {
            await Task.Delay(100);

            ConsoleLinker.Instance.SetEyetrackerSetCursorPos(true);
        }

        /// <summary>
        /// Async void: the caller returns at the first await, and base navigation happens only
        /// after ShowSaveAlert completes.
        /// </summary>
        public override async void NavigateAsync(string key, string parent, object bindingContext = null, bool back = false, object all = null)
        {
            await ShowSaveAlert();

            base.NavigateAsync(key, parent, bindingContext, back, all);
        }

        /// <summary>
        /// On a non-null new entity, points VMExecutionPlugin at the plugins whose Entity_ID equals
        /// that entity's ID, sets a default ExecutionPlugin bound to it, and reloads. On null the
        /// previous plugin list is kept.
        /// </summary>
        public override void OnCurrentChange(T oldValue, T newValue)
        {
            if (newValue != null)
            {
                var ce = newValue != null ? newValue.ID : String.Empty;
                VMExecutionPlugin.Default = new ExecutionPlugin() { Entity_ID = ce };
                VMExecutionPlugin.Query = x => x.Entity_ID == ce;
                VMExecutionPlugin.NoSetCurrent = NoSetCurrent;
                VMExecutionPlugin.Load();
            }

            base.OnCurrentChange(oldValue, newValue);
        }

        #endregion 

        #region Methods

        /// <summary>
        /// Navigation is allowed only while an entity is selected.
        /// </summary>
        public override bool CanNavigate(object nothing)
        {
            return (Current != null);
        }

        #endregion

        /// <summary>
        /// Acts only when FunctionButton is exactly "Control" (case-sensitive); C clones, "Canc"
        /// deletes, N adds and S saves, in either letter case. Any other value does nothing.
        /// </summary>
        public void Shortcuts(string FunctionButton, string PressedButton)
        {
            if (FunctionButton == "Control")
            {
                switch (PressedButton)
                {
                    case "C":
                    case "c":
                        this.CloneCurrentEntity(Current);
                        break;

                    case "Canc":
                        this.Delete(Current);
                        break;

                    case "N":
                    case "n":
                        this.Add();
                        break;
                    case "s":
                    case "S":
                        this.Save();
                        break;
                        
                }
            }
        }

        /// <summary>
        /// Created by EnableAutomaticScanController and stopped and disposed by
        /// SelectWithController.
        /// </summary>
        public System.Timers.Timer ScanControllerTimer { get; set; }



        /// <summary>
        /// Shared position for all scan methods, holding a ZIndex value, not a list position.
        /// </summary>
        public int IndexStart { get; set; }
        public int ScanPeriod { get; set; }

        /// <summary>
        /// Starts automatic scanning, reading the period from the current user settings. Periods
        /// under 1000 ms are replaced with 1500: 800 becomes 1500, while 1000 stays 1000.
        /// </summary>
        public void EnableAutomaticScanController()
        {
            ScanPeriod = AppViewModel.App.UserDB.Current.SwitchScanPeriod;

            if (ScanPeriod < 1000)
            {
                ScanPeriod = 1500;
            }

            // Scanning always restarts from ZIndex 0.
            IndexStart = 0;

            // System.Timers fires on a thread-pool thread, so each tick is marshalled to the UI
            // thread before Current is changed.
            ScanControllerTimer = new System.Timers.Timer(ScanPeriod);
            ScanControllerTimer.Enabled = true;
            ScanControllerTimer.Elapsed += new ElapsedEventHandler(AutomaticScanWithController);

            ScanControllerTimer.Start();
        }

        /// <summary>
        /// On each tick, moves Current to the item whose ZIndex equals IndexStart and advances it;
        /// past the last index it resets to 0 without selecting. With 3 items the ticks select 0,
        /// 1, 2, then one idle tick, then 0 again.
        /// </summary>
        public void AutomaticScanWithController(object source, ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
            Console.WriteLine("IndexStart="+IndexStart);

            // If Items is null, Items?.Count - 1 is null, the comparison is false and the index
            // resets.
            if (IndexStart <= Items?.Count - 1)
            {
                ManualCurrentChange(IndexStart);
                IndexStart++;
            }
            else
            {
                IndexStart = 0;
            }
            });
        }
        /// <summary>
        /// Steps Current synchronously through ZIndex IndxStart up to IndexEnd - 1 with no delay,
        /// leaving IndexStart equal to IndexEnd; nothing happens when IndxStart &gt;= IndexEnd.
        /// </summary>
        public void SequencyScanMultipleCell(int IndxStart, int IndexEnd)
        {
            IndexStart = IndxStart;

            while (IndexStart < IndexEnd)
            {
                ManualCurrentChange(IndexStart);
                IndexStart++;
            }
        }

        public void DrawingHorizontalRectangle(int CellNumber)
        {
        }

        public void DrawingVerticalRectangle(int CellNumber)
        {
        }

        /// <summary>
        /// Requires EnableAutomaticScanController to have run first, since the timer is stopped and
        /// disposed here.
        /// </summary>
        public void SelectWithController()
        {
            ScanControllerTimer.Stop();
            ScanControllerTimer.Dispose();

            var X = this.Current.X;
            var Yselected = this.Current.Y;
            var Hselected = this.Current.H;
            var Wselected = this.Current.W;

            var x = X + (Wselected / 2);
            var y = Yselected + (Hselected / 2);
        }

        /// <summary>
        /// The argument is a ZIndex value; First throws InvalidOperationException when no item has
        /// it, e.g. asking for 1 when the ZIndex values are 0, 2, 5.
        /// </summary>
        public void ManualCurrentChange(int IndexOfNewCurrent)
        {
            var First = this.Items.Where(w => w.ZIndex == IndexOfNewCurrent).First();
            var indx = this.Items.IndexOf(First);

            var newCurrent = this.Items.ElementAt(indx);
            if (newCurrent != null)
                this.Current = newCurrent;
        }

        /// <summary>
        /// Visits ZIndex values in row order for a grid; with 2 rows and 3 columns the order is 0,
        /// 1, 2, 3, 4, 5.
        /// </summary>
        public void RowScanMode(int NumberOfRaw, int NumberOfColumn)
        {
            for (int i = 0; i < NumberOfRaw; i++)
            {
                // Row i starts at index i*NumberOfColumn.
                var start = i * NumberOfColumn;

                // The upper bound is start+NumberOfColumn, so each row is visited in turn.
                for (int j = start; j < start + NumberOfColumn; j++)
                {
                    ManualCurrentChange(j);
                }
            }
        }

        /// <summary>
        /// Visits ZIndex values column by column: with 3 columns and 7 items the order is 0, 3, 6,
        /// then 1, 4, then 2, 5.
        /// </summary>
        public void ColumnScanMode(int NumberOfColumn, int NumberOfItems)
        {
            for (int i = 0; i < NumberOfColumn; i++)
            {
                for (int j = i; j < NumberOfItems; j += NumberOfColumn)
                {
                    ManualCurrentChange(j);
                }
            }
        }
    }
}
