using Autofac;
using Matrix;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Models.DBModels;
using Matrix.Shared.Utility;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PCLStorage;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Cell = Matrix.Shared.Models.Cell;

namespace Matrix.Shared.ViewModels
{
    /// <summary>
    /// Shared base for record screens over entities of type T. Records are read and written through
    /// IGenericRepository&lt;T&gt;, the loaded set is kept in Items, and the selected record is
    /// Current. Item property changes are passed on to parent screens through ParentNotify.
    /// </summary>
    public class ViewModelBase<T> : ViewModelBase, IViewModelBase
        where T : EntityBase, new()
    {
        /// <summary>
        /// The generic repository
        /// </summary>
        protected IGenericRepository<T> gar;

        /// <summary>
        /// The load on current change
        /// </summary>
        protected bool loadOnCurrentChange;

        #region COMMANDS

        /// <summary>
        /// The _ load command
        /// </summary>
        private Command _LoadCommand;

        /// <summary>
        /// The _ refresh command
        /// </summary>
        private Command _RefreshCommand;

        /// <summary>
        /// The _ select command
        /// </summary>
        private Command _SelectCommand;

        /// <summary>
        /// The _ add command
        /// </summary>
        private Command _AddCommand;

        /// <summary>
        /// The _ delete command
        /// </summary>
        private Command _DeleteCommand;

        /// <summary>
        /// The _rename command
        /// </summary>
        private Command _renameCommand;

        /// <summary>
        /// The _save command
        /// </summary>
        private Command _saveCommand;
        /// <summary>
        /// The _ search command
        /// </summary>
        private Command _SearchCommand;
        /// <summary>
        /// The _ duplicate command
        /// </summary>
        private Command _DuplicateCommand;

        /// <summary>
        /// The _ move entity command
        /// </summary>
        private Command _MoveEntityCommand;

        /// <summary>
        /// The _clone current entity command
        /// </summary>
        private Command _cloneCurrentEntityCommand;

        /// <summary>
        /// The _import entity command
        /// </summary>
        private Command _importEntityCommand;

        /// <summary>
        /// Gets or sets the load command.
        /// </summary>
        /// <value>
        /// The load command.
        /// </value>
        public Command LoadCommand { get => _LoadCommand; set { var old = _LoadCommand; _LoadCommand = value; if (old != value) OnPropertyChanged(old); } }

        /// <summary>
        /// Gets or sets the refresh command.
        /// </summary>
        /// <value>
        /// The refresh command.
        /// </value>
        public Command RefreshCommand { get => _RefreshCommand; set { var old = _RefreshCommand; _RefreshCommand = value; if (old != value) OnPropertyChanged(old); } }

        /// <summary>
        /// Gets or sets the select command.
        /// </summary>
        /// <value>
        /// The select command.
        /// </value>
        public Command SelectCommand { get => _SelectCommand; set { var old = _SelectCommand; _SelectCommand = value; if (old != value) OnPropertyChanged(old); } }

        /// <summary>
        /// Gets or sets the add command.
        /// </summary>
        /// <value>
        /// The add command.
        /// </value>
        public Command AddCommand { get => _AddCommand; set { var old = _AddCommand; _AddCommand = value; if (old != value) OnPropertyChanged(old); } }

        /// <summary>
        /// Gets or sets the delete command.
        /// </summary>
        /// <value>
        /// The delete command.
        /// </value>
        public Command DeleteCommand { get => _DeleteCommand; set { var old = _DeleteCommand; _DeleteCommand = value; if (old != value) OnPropertyChanged(old); } }

        /// <summary>
        /// Gets or sets the rename command.
        /// </summary>
        /// <value>
        /// The rename command.
        /// </value>
        public Command RenameCommand { get => _renameCommand; set { var old = _renameCommand; _renameCommand = value; if (old != value) OnPropertyChanged(old); } }

        /// <summary>
        /// Gets or sets the save command.
        /// </summary>
        /// <value>
        /// The save command.
        /// </value>
        public Command SaveCommand
        {
            get => this._saveCommand;
            set
            {
                Command oldValue = this._saveCommand;
                if (oldValue == value) return;
                this._saveCommand = value;
                this.OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Gets or sets the includes.
        /// </summary>
        /// <value>
        /// The includes.
        /// </value>
        public Includes<T> Includes { get; set; }

        /// <summary>
        /// Gets or sets the search command.
        /// </summary>
        /// <value>
        /// The search command.
        /// </value>
        public Command SearchCommand
        { get => _SearchCommand; set { var old = _SearchCommand; _SearchCommand = value; if (old != value) OnPropertyChanged(old); } }

        /// <summary>
        /// Gets or sets the duplicate command.
        /// </summary>
        /// <value>
        /// The duplicate command.
        /// </value>
        public Command DuplicateCommand
        { get => _DuplicateCommand; set { var old = _DuplicateCommand; _DuplicateCommand = value; if (old != value) OnPropertyChanged(old); } }

        /// <summary>
        /// Gets or sets the move entity command.
        /// </summary>
        /// <value>
        /// The move entity command.
        /// </value>
        public Command MoveEntityCommand
        { get => _MoveEntityCommand; set { var old = _MoveEntityCommand; _MoveEntityCommand = value; if (old != value) OnPropertyChanged(old); } }

        /// <summary>
        /// Gets or sets the clone current entity command.
        /// </summary>
        /// <value>
        /// The clone current entity command.
        /// </value>
        public Command CloneCurrentEntityCommand { get => _cloneCurrentEntityCommand; set { var old = _cloneCurrentEntityCommand; _cloneCurrentEntityCommand = value; if (old != value) OnPropertyChanged(old); } }

        /// <summary>
        /// Gets or sets the import entity command.
        /// </summary>
        /// <value>
        /// The import entity command.
        /// </value>
        public Command ImportEntityCommand { get => _importEntityCommand; set { var old = _importEntityCommand; _importEntityCommand = value; if (old != value) OnPropertyChanged(old); } }

        #endregion COMMANDS

        /// <summary>
        /// Gets or sets a value indicating whether [no set current].
        /// </summary>
        /// <value>
        /// <c>true</c> if [no set current]; otherwise, <c>false</c>.
        /// </value>
        public bool NoSetCurrent
        {
            get => _noSetCurrent;
            set
            {
                // NoSetCurrent raises no change notification. It is read at the time of each Load
                // or Refresh.
                if (value == _noSetCurrent)
                    return;

                _noSetCurrent = value;
            }
        }

        /// <summary>
        /// Determines whether this instance can import the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        ///   <c>true</c> if this instance can import the specified item; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool CanImport(object item) => true;

        /// <summary>
        /// The save alert
        /// </summary>
        private bool _SaveAlert = true;

        /// <summary>
        /// The default filter
        /// </summary>
        private T _DefaultFilter = new T();

        /// <summary>
        /// The no set current
        /// </summary>
        private bool _noSetCurrent;

        /// <summary>
        /// The count
        /// </summary>
        protected int count = 0;

        /// <summary>
        /// The _ search text
        /// </summary>
        private string _SearchText;

        /// <summary>
        /// The _ cloned entity new name
        /// </summary>
        private string _ClonedEntityNewName;

        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        /// <value>
        /// The search text.
        /// </value>
        public string SearchText { get => _SearchText; set { var old = _SearchText; _SearchText = value; if (old != value) OnPropertyChanged(old); } }

        /// <summary>
        /// Gets or sets the name of the cloned entity new.
        /// </summary>
        /// <value>
        /// The name of the cloned entity new.
        /// </value>
        public string ClonedEntityNewName
        {
            get => _ClonedEntityNewName; set { var old = _ClonedEntityNewName; _ClonedEntityNewName = value; if (old != value) OnPropertyChanged(old); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ViewModelBase{T}"/> is SaveAlert.
        /// </summary>
        /// <value>
        ///   <c>true</c> if SaveAlert; otherwise, <c>false</c>.
        /// </value>
        public bool SaveAlert
        {
            get => this._SaveAlert;
            set
            {
                bool oldValue = this._SaveAlert;
                if (oldValue == value)
                    return;
                this._SaveAlert = value;
                this.OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Gets or sets the default filter.
        /// </summary>
        /// <value>
        /// The default filter.
        /// </value>
        public T DefaultFilter
        {
            get => this._DefaultFilter;
            set
            {
                T oldValue = this._DefaultFilter;
                if (oldValue == value)
                    return;
                this._DefaultFilter = value;
                this.OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// The _ default
        /// </summary>
        private T _Default;

        /// <summary>
        /// The _temp entity name
        /// </summary>
        private string _tempEntityName;

        /// <summary>
        /// Gets or sets the default.
        /// </summary>
        /// <value>
        /// The default.
        /// </value>
        public T Default
        {
            get => _Default;
            set
            {
                if (_Default == value)
                    return;

                var old = _Default;
                _Default = value;
                OnPropertyChanged(old);
            }
        }

        /// <summary>
        /// Gets or sets the name of the temporary entity.
        /// </summary>
        /// <value>
        /// The name of the temporary entity.
        /// </value>
        public string TempEntityName
        {
            get => _tempEntityName; set { var old = _tempEntityName; _tempEntityName = value; if (old != value) OnPropertyChanged(old); }
        }

        /// <summary>
        /// The _ current
        /// </summary>
        private T _Current;

        /// <summary>
        /// Gets or sets the current.
        /// </summary>
        /// <value>
        /// The current.
        /// </value>
        public T Current
        {
            get => _Current;
            set
            {
                // The field is set before the change events, so handlers that read Current see the
                // new value.
                var old = _Current;
                if (old == value)
                    return;

                _Current = value;
                OnPropertyChanging(old);
                OnCurrentChange(old, value);
                OnPropertyChanged(old);
                _Current = value;
                // Any pending rename edit is dropped when the selection changes.
                TempEntityName = Current?.Name;
            }
        }

        /// <summary>
        /// The _items count
        /// </summary>
        private string _itemsCount;

        /// <summary>
        /// The _ z index count
        /// </summary>
        private int _ZIndexCount;

        /// <summary>
        /// Gets or sets the items count.
        /// </summary>
        /// <value>
        /// The items count.
        /// </value>
        public string ItemsCount { get => _itemsCount; set { var old = _itemsCount; _itemsCount = value; if (old != value) OnPropertyChanged(old); } }

        /// <summary>
        /// Gets or sets the z index count.
        /// </summary>
        /// <value>
        /// The z index count.
        /// </value>
        public int ZIndexCount
        {
            get => this._ZIndexCount;
            set
            {
                int oldValue = this._ZIndexCount;
                if (oldValue == value)
                    return;
                this._ZIndexCount = value;
                this.OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// The _ query
        /// </summary>
        private System.Linq.Expressions.Expression<Func<T, bool>> _Query;

        /// <summary>
        /// The _ filter
        /// </summary>
        private Query<T> _Filter;

        /// <summary>
        /// Gets or sets the query.
        /// </summary>
        /// <value>
        /// The query.
        /// </value>
        public System.Linq.Expressions.Expression<Func<T, bool>> Query { get => _Query; set { var old = _Query; _Query = value; if (old != value) OnPropertyChanged(old); } }

        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>
        /// The filter.
        /// </value>
        public Query<T> Filter
        {
            get
            {
                // Filter is created on first read and bound to DefaultFilter. When it raises its
                // callback, the list is refreshed with Query AND the filter's own expression, so a
                // filter change can only narrow the base Query and never widen it.
                _Filter = _Filter ?? new Query<T>((sender, e) => Refresh(Query.And(sender.GetExpression())), DefaultFilter);
                return _Filter;
            }
            set { var old = _Filter; _Filter = value; if (old != value) OnPropertyChanged(old); }
        }

        /// <summary>
        /// The _ items
        /// </summary>
        private TableSource<T> _Items;

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public TableSource<T> Items
        {
            get => this._Items;
            set
            {
                if (this._Items != value)
                {
                    var oldValue = this._Items;
                    this._Items = value;
                    OnPropertyChanged(oldValue);
                }

                // ItemsCount is recomputed on every assignment, even when the same instance is set
                // again after items were added to it.
                ItemsCount = Items?.Count.ToString();
            }
        }

        /// <summary>
        /// The _ cloned structure name
        /// </summary>
        private string _ClonedStructureName;

        /// <summary>
        /// Gets or sets the name of the cloned structure.
        /// </summary>
        /// <value>
        /// The name of the cloned structure.
        /// </value>
        public string ClonedStructureName { get => _ClonedStructureName; set { var old = _ClonedStructureName; _ClonedStructureName = value; if (old != value) OnPropertyChanged(old); } }

        /// <summary>
        /// The lock refresh
        /// </summary>
        private object lockRefresh = new object();

        /// <summary>
        /// The repository delete started by the last DeleteItem call
        /// </summary>
        private Task pendingDelete;

        /// <summary>
        /// The last refresh
        /// </summary>
        protected DateTime lastRefresh = DateTime.Now;

        /// <summary>
        /// Gets or sets the view model template.
        /// </summary>
        /// <value>
        /// The view model template.
        /// </value>
        public ViewModelBase<T> ViewModelTemplate { get; set; }

        #region EVENTS

        /// <summary>
        /// Occurs when [parent notify].
        /// </summary>
        public event ParentNotifierEventHandler ParentNotify
        {
            add { parentNotifyEventHandler += value; }
            remove { parentNotifyEventHandler -= value; }
        }

        /// <summary>
        /// Occurs when [item added].
        /// </summary>
        public event ItemEventHandler ItemAdded;

        /// <summary>
        /// Occurs when [item removing].
        /// </summary>
        public event ItemEventHandler ItemRemoving;

        /// <summary>
        /// Occurs when [item removed].
        /// </summary>
        public event ItemEventHandler ItemRemoved;

        /// <summary>
        /// Occurs when [items removed].
        /// </summary>
        public event ItemsEventHandler ItemsRemoved;

        /// <summary>
        /// Occurs when [item property changed].
        /// </summary>
        public event PropertyChangedEventHandler ItemPropertyChanged;

        #endregion EVENTS

        #region INIT

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase{T}"/> class.
        /// </summary>
        /// <param name="Query">The query.</param>
        /// <param name="Includes">The includes.</param>
        /// <param name="NoSetCurrent">if set to <c>true</c> [no set current].</param>
        /// <param name="ViewModelTemplate">The view model template.</param>
        public ViewModelBase(System.Linq.Expressions.Expression<Func<T, bool>> Query = null, Includes<T> Includes = null,
            bool NoSetCurrent = false, ViewModelBase<T> ViewModelTemplate = null)
        {
            this.NoSetCurrent = NoSetCurrent;
            // With no query given, the base query is x => false. Load then returns nothing from
            // the database until a query is passed in, because Load combines Query with the filter
            // using And.
            this.Query = Query ?? (x => false);
            this.Includes = Includes ?? new Includes<T>();
            Default = new T();
            this.ViewModelTemplate = ViewModelTemplate;
            // PreInit and Init are virtual and run before gar is resolved and before any derived
            // constructor body. Overrides must not use gar or fields that a subclass sets in its
            // own constructor.
            PreInit();
            Init();
            // The repository is resolved last, after the commands have been built.
            this.gar = App.Container.Resolve<IGenericRepository<T>>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase{T}"/> class.
        /// </summary>
        /// <param name="viewmodel">The viewmodel.</param>
        /// <param name="ViewModelTemplate">The view model template.</param>
        public ViewModelBase(ViewModelBase<T> viewmodel, ViewModelBase<T> ViewModelTemplate = null) : this(viewmodel.Query, viewmodel.Includes, viewmodel.NoSetCurrent, ViewModelTemplate)
        {
            this.gar = App.Container.Resolve<IGenericRepository<T>>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelBase{T}"/> class.
        /// </summary>
        public ViewModelBase()
        {
        }

        /// <summary>
        /// Pres the initialize.
        /// </summary>
        public virtual void PreInit()
        {

        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Init()
        {
            InitStaticCommands();
        }

        /// <summary>
        /// Initializes the static commands.
        /// </summary>
        public override void InitStaticCommands()
        {
            base.InitStaticCommands();
            SearchCommand = null;
            SearchCommand = new Command((item) => SearchByName(item), item => CanSearch(item));
            LoadCommand = null;
            LoadCommand = new Command((item) => Load(item), item => CanLoad(item));
            RefreshCommand = null;
            RefreshCommand = new Command((item) => Refresh(item), item => CanRefresh(item));
            SelectCommand = new Command((item) => SelectCurrent(item));
            RenameCommand = new Command(par => Rename((string)par));
            // Add, Delete and Save keep a command that already exists, for example one assigned in
            // PreInit. Refresh then re-evaluates CanExecute for it. Search, Load, Refresh and
            // Select are always replaced.
            AddCommand = AddCommand ?? new Command((item) => Add(item), item => CanAdd(item));
            AddCommand.Refresh();
            DeleteCommand = DeleteCommand ?? new Command((item) => Delete(item), item => CanDelete(item));
            DeleteCommand.Refresh();
            SaveCommand = SaveCommand ?? new Command((item) => Save(item), item => CanSave(item));
            SaveCommand.Refresh();
        }

        public virtual bool CanLoad(object item = null) => true;

        #endregion INIT

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <param name="parentIdQuery">The query.</param>
        /// <returns></returns>
        public virtual async Task<List<T>> GetItems(System.Linq.Expressions.Expression<Func<T, bool>> parentIdQuery)
        {
            IGenericRepository<T> _gar = App.Container.Resolve<IGenericRepository<T>>();
            var result = await _gar.SearchAsync(parentIdQuery);
            return result.ToList();
        }

        /// <summary>
        /// Loads the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        public virtual void Load(System.Linq.Expressions.Expression<Func<T, bool>> query)
        {
            Load((object)query, null);
        }

        /// <summary>
        /// Loads the specified item.
        /// </summary>
        public virtual async void Load(object item = null, Action<object> OnCompleted = null)
        {
            try
            {
                IGenericRepository<T> gar = App.Container.Resolve<IGenericRepository<T>>();
                // A non-null item must be an Expression<Func<T, bool>>. Any other type fails the
                // cast, and the catch below swallows the error; Items is then left as it was.
                var query = item != null ? (System.Linq.Expressions.Expression<Func<T, bool>>)item : Query;
                // Database results are narrowed by both the query and the filter. The entities
                // already tracked locally are narrowed by the query only.
                var itemsdb = (await gar.SearchAsync(query.And(Filter.GetExpression()))).ToList();
                var itemsLocal = gar.GetLocalEntities().OrderBy(i => i.ZIndex).ToList().AsQueryable().Where(query).ToList();

                // Whichever list is longer wins, database or locally tracked. On a tie the local
                // list is used, so records that have been added but not yet saved can still
                // appear.
                var res = itemsdb.Count > itemsLocal.Count ? itemsdb : itemsLocal;
                Items?.Dispose();
                Items = new TableSource<T>(res.OrderBy(i => i.ZIndex))
                {
                    ItemPropertyChanged = OnItemPropertyChange
                };
                // Each entity gets a back-reference to this view model, so it can call back into
                // it.
                Items.ToList().ForEach(f => f.ViewModel = this);

                // Every successful Load moves the selection to the first item with the lowest
                // ZIndex, unless NoSetCurrent is true. An empty result leaves Current as it was.
                if (Items.Any() && !NoSetCurrent)
                    Current = Items.FirstOrDefault();

                // OnCompleted runs only on success. An exception skips it with no signal to the
                // caller.
                if (OnCompleted != null)
                    OnCompleted(this);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Called when [json error].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ErrorEventArgs"/> instance containing the event data.</param>
        private static void OnJsonError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e)
        {
            if (e.CurrentObject == null)
            {
                Console.WriteLine("Serialization on {path} generated an exception {Error} with warning {Message}",
                    e.ErrorContext.Path, e.ErrorContext.Error.GetType().Name, e.ErrorContext.Error.Message);
            }
            else
            {
                var objectName = e.CurrentObject.GetType().Name;
                Console.WriteLine("Serialization on {Name} had issues with path {Path} and generated an exception {Error} with warning {Message}",
                    e.CurrentObject.GetType().Name, e.ErrorContext.Path, e.ErrorContext.Error.GetType().Name, e.ErrorContext.Error.Message);
            }
            // The error is marked handled so that serialization goes on. The copy made by CopyT
            // may then lack the member that failed.
            e.ErrorContext.Handled = true;
        }

        /// <summary>
        /// Copies the t.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        public T CopyT(T entity)
        {
            T ret = new T();
            try
            {
                // The entity is deep copied by a JSON round trip. Null and default-valued members
                // are left out, reference loops are cut, and members that fail are skipped, so
                // those members keep the values that T's constructor gives them.
                ret = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(entity, new JsonSerializerSettings()
                {
                    Error = OnJsonError,
                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    NullValueHandling = NullValueHandling.Ignore,
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                    ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                }));
            }
            catch (Exception)
            {
                throw;
            }
            return ret;
        }

        /// <summary>
        /// Determines whether this instance [can clone] the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can clone] the specified item; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool CanClone(object item) => Current != null;

        /// <summary>
        /// Clones the current entity.
        /// </summary>
        public virtual Dictionary<string, string> CloneCurrentEntity(object item) => new Dictionary<string, string>();

        /// <summary>
        /// Imports the entity.
        /// </summary>
        /// <param name="item">The item.</param>
        public virtual Dictionary<string, string> ImportEntity(object item) => new Dictionary<string, string>();

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="propertyName">Name of the property.</param>
        public override void OnPropertyChanged(object oldValue, [CallerMemberName] string propertyName = null)
        {
            switch (propertyName)
            {
                case "SearchText":
                    // The new value is read back by reflection, because the OnPropertyChanged
                    // override only receives the old value.
                    var newValue = GetType().GetProperty(propertyName)?.GetValue(this);
                    // This condition holds for every value, whether null, blank or non-empty. So
                    // every SearchText change, including clearing it, runs SearchCommand whenever
                    // CanSearch allows it.
                    if ((newValue != null && newValue.ToString().Length > 0) || string.IsNullOrWhiteSpace(newValue?.ToString()))
                    {
                        bool canSearch = SearchCommand.CanExecute(newValue);
                        if (canSearch)
                            SearchCommand.Execute(newValue);
                    }

                    break;

                default:
                    break;
            }
            // The search is started before the base notification is raised.
            base.OnPropertyChanged(oldValue, propertyName);
        }

        /// <summary>
        /// Called when [item property change].
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="propertyName">Name of the property.</param>
        public virtual void OnItemPropertyChange(T entity, string propertyName)
        {
            // For an item that is not Current, OnPropertyCurrentChange already notifies the
            // parent. The parent therefore gets that notification twice: once from there and once
            // below.
            if (Current != entity)
                OnPropertyCurrentChange(entity, propertyName);
            // The property name "AddItem" serves as a signal to reload the list.
            if (propertyName == "AddItem")
                Refresh();
            PropertyInfo propEntity = entity.GetType().GetProperty(propertyName);
            // A name that is not a real property of the entity still notifies, with NewValue set
            // to null.
            object val = propEntity != null ? propEntity.GetValue(entity) : null;
            ItemPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            ParentNotifierEventargs newargs = new ParentNotifierEventargs() { Entity = entity, NewValue = val, PropertyName = propertyName };
            OnParentNotify(newargs);
        }

        #region Current

        /// <summary>
        /// Selects the current.
        /// </summary>
        /// <param name="item">The item.</param>
        public void SelectCurrent(object item)
        {
            // The item must be a T or null. Any other type throws InvalidCastException.
            Current = (T)item;
        }

        #endregion Current

        #region SEARCH

        /// <summary>
        /// Searches the name of the by.
        /// </summary>
        /// <param name="obj">The object.</param>
        public void SearchByName(object obj = null)
        {
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // The comparison is case-insensitive and matches any substring of Name. It
                // replaces Query rather than combining with it, although Refresh still applies
                // Filter. A null Name throws.
                Search(x => x.Name.ToLowerInvariant().Contains(SearchText.ToLowerInvariant()));
            }
            else
            {
                Search(Query);
            }
        }

        /// <summary>
        /// Determines whether this instance can search the specified search query.
        /// </summary>
        /// <param name="obj">Search query.</param>
        /// <returns>
        ///   <c>true</c> if this instance can search the specified search query; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool CanSearch(object obj = null) => true;

        /// <summary>
        /// Searches the specified search query.
        /// </summary>
        /// <param name="obj">Search query.</param>
        public virtual void Search(object obj = null)
        {
            // A non-null obj must be an Expression<Func<T, bool>>, or the cast throws.
            var query = obj != null ? (System.Linq.Expressions.Expression<Func<T, bool>>)obj : Query;
            Refresh(query);
        }

        /// <summary>
        /// Searches the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        public virtual void Search(System.Linq.Expressions.Expression<Func<T, bool>> query)
        {
            Refresh(query);
        }

        #endregion SEARCH

        /// <summary>
        /// Determines whether this instance can refresh the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        ///   <c>true</c> if this instance can refresh the specified item; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool CanRefresh(object item = null) => true;

        /// <summary>
        /// Refreshes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public virtual async void Refresh(object item = null)
        {
            // This is a one-second window measured from lastRefresh. A call inside the window
            // returns early only when count is already above 1 before it is incremented. Every
            // call that passes resets count to 0.
            if (DateTime.Now.Subtract(lastRefresh) < TimeSpan.FromMilliseconds(1000) && count++ > 1)
                return;
            count = 0;

            lastRefresh = DateTime.Now;
            // The ID is captured before Items is rebuilt, so the same record can be selected again
            // in the new list.
            string currentId = Current?.ID;

            System.Linq.Expressions.Expression<Func<T, bool>> query = item != null ? (System.Linq.Expressions.Expression<Func<T, bool>>)item : Query;
            Items?.Dispose();
            // All rows are fetched and then filtered in memory with the compiled query AND the
            // filter. Unlike Load, locally tracked entities are not merged in.
            var results = (await App.Container.Resolve<IGenericRepository<T>>().GetAllAsync()).OrderBy(i => i.ZIndex).ToList().Where(Utility.And(query, Filter.GetExpression()).Compile());

            // The new TableSource instance makes the Items setter raise its change notification
            // and recompute ItemsCount.
            Items = new TableSource<T>(results)
            { ItemPropertyChanged = (T entity, string propertyName) => { OnItemPropertyChange(entity, propertyName); } };
            Items?.ToList().ForEach(f => f.ViewModel = this);


            // The selection is restored by the saved ID. If no item has the saved ID, Current
            // becomes null.
            if (Items.Any() && !NoSetCurrent)
                Current = Items.FirstOrDefault(f => f.ID == currentId);
        }

        /// <summary>
        /// Refreshes the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        public virtual void Refresh(System.Linq.Expressions.Expression<Func<T, bool>> query)
        {
            Refresh(query as object);
        }

        #region CRUD

        /// <summary>
        /// Generates the new clone identifier.
        /// </summary>
        /// <param name="originalId">The original identifier.</param>
        /// <returns></returns>
        public string GenerateNewCloneId(string originalId)
        {
            // This builds "{new guid}-#-{base}". For "abc" the result is "{guid}-#-abc". For
            // "X-#-abc" the base is the text before the last "-#", which gives "{guid}-#-X". An ID
            // that contains "#" but not "-#" makes Substring throw ArgumentOutOfRangeException.
            Guid guid = Guid.NewGuid();
            string newId = string.Empty;
            int index = 0;
            string strippedCurrent = string.Empty;
            if (originalId.Contains("#"))
            {
                index = originalId.LastIndexOf("-#");
                strippedCurrent = originalId.Substring(0, index);
                newId = $"{guid}-#-{strippedCurrent}";
            }
            else
            {
                newId = $"{guid}-#-{originalId}";
            }
            return newId;
        }

        /// <summary>
        /// Clones the entity.
        /// </summary>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        public virtual T CloneEntity(T defaultValue)
        {
            T entity = new T();
            // This is a shallow copy of the public instance properties. Reference values such as
            // collections are shared with the source. Properties that cannot be read or written
            // are skipped silently.
            var properties = defaultValue.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var property in properties)
            {
                try
                {
                    var value = property.GetValue(defaultValue);
                    property.SetValue(entity, value);
                }
                catch (Exception) { }
            }
            // The copied ID is always replaced, so a clone never keeps the ID of its source.
            entity.ID = entity.GenerateId();
            return entity;
        }

        /// <summary>
        /// Creates the entity.
        /// </summary>
        /// <param name="canGenerateId">if set to <c>true</c> [can generate identifier].</param>
        /// <returns></returns>
        public virtual T Create(bool canGenerateId = false)
        {
            try
            {
                // New entities start as a copy of Default, with a fresh creation date.
                T cloneEntity = CloneEntity(Default);
                cloneEntity.CreationDate = DateTime.Now;
                // CloneEntity has already given the entity a new ID. With canGenerateId set,
                // GenerateId is called a second time.
                if (canGenerateId)
                {
                    T entity = cloneEntity;
                    entity.ID = entity.GenerateId();
                }
                return cloneEntity;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Determines whether this instance can add the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        ///   <c>true</c> if this instance can add the specified item; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool CanAdd(object item = null) => true;

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        public virtual T Add(object item = null)
        {
            try
            {
                // A non-null item must be a T. Null creates a new entity from Default with a
                // generated ID.
                T newItem = item != null ? (T)item : Create(true);
                // The new item goes after the current highest ZIndex. For example, with ZIndex
                // values 0, 1 and 4 the new one gets 5. An empty or null list gives 0.
                ZIndexCount = (Items != null && Items.Count != 0 ? Items.Max(i => i.ZIndex) + 1 : 0);
                newItem.ZIndex = ZIndexCount;

                // Only Cell items are renamed, and only when the list already holds more than one
                // item. With ZIndexCount 5 the name is "Scheda 6".
                if (newItem is Cell && Items != null && Items.Count > 1)
                    newItem.Name = $"Scheda {ZIndexCount + 1}";

                IGenericRepository<T> gar = App.Container.Resolve<IGenericRepository<T>>();

                // The insert is not awaited. The item is shown and selected before the repository
                // finishes.
                gar.InsertAsync(newItem);
                if (Items != null)
                {
                    Items.Add(newItem);
                    // The list is wrapped in a new TableSource so that the Items setter raises a
                    // change and updates ItemsCount.
                    var oldItems = Items;
                    Items = new TableSource<T>(Items) { ItemPropertyChanged = OnItemPropertyChange };
                    oldItems.Dispose();
                }
                else
                {
                    // This path assumes that TableSource accepts a null source and starts out
                    // empty.
                    Items = new TableSource<T>(null);
                    Items.Add(newItem);
                    var oldItems = Items;
                    Items = new TableSource<T>(Items) { ItemPropertyChanged = OnItemPropertyChange };
                    oldItems.Dispose();
                }
                try
                {
                    // If a Current-change handler throws, the new item is still returned, but
                    // ItemAdded is not raised.
                    Current = newItem;
                }
                catch (Exception)
                {
                    return newItem;
                }

                ItemAdded?.Invoke(this, new ItemEventArgs(newItem));
                return newItem;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Determines whether this instance can delete the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        ///   <c>true</c> if this instance can delete the specified item; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool CanDelete(object item = null) => Current != null;

        /// <summary>
        /// Deletes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public virtual async void Delete(object item = null)
        {
            // ItemRemoving is raised before anything is removed, even when item is null, in which
            // case DeleteItem falls back to Current.
            ItemRemoving?.Invoke(this, new ItemEventArgs(item));
            try
            {
                // DeleteItem is async void. The repository delete it starts is awaited before
                // Current is re-raised and the list is refreshed.
                pendingDelete = null;
                DeleteItem(item);
                if (pendingDelete != null)
                    await pendingDelete;
                // Current is re-raised so that dependents react, before Refresh reloads the list.
                ForceCurrentChange();
                Refresh();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes the by identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public virtual void DeleteById(string id)
        {
            try
            {
                // An unknown ID gives null, and Delete then removes Current instead.
                T itemToDelete = Items.FirstOrDefault(e => e.ID == id);
                Delete(itemToDelete);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes the item.
        /// </summary>
        /// <param name="item">The item.</param>
        public virtual async void DeleteItem(object item = null)
        {
            try
            {
                // With no item given, Current is deleted. The item is removed from the list before
                // the repository delete starts.
                T entity = item != null ? (T)item : Current;
                if (entity != null)
                {

                    Items.Remove(entity);
                    pendingDelete = gar.DeleteAsync(entity.ID, default(T));
                    await pendingDelete;
                }
                // ItemRemoved is raised even when there was nothing to delete, with a null entity.
                ItemRemoved?.Invoke(this, new ItemEventArgs(entity));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes the items.
        /// </summary>
        /// <param name="itemsToDelete">The items to delete.</param>
        public virtual void DeleteItems(IEnumerable<object> itemsToDelete)

        {
            try
            {
                // A null or empty sequence returns at once, with no events and no refresh.
                if (itemsToDelete == null || (itemsToDelete != null && itemsToDelete.Count() < 1))
                    return;

                List<dynamic> items = itemsToDelete.ToList();
                int i = items.Count;
                // Items are deleted from last to first. Each DeleteItem call starts its own delete
                // without waiting for the one before.
                while (i-- > 0)
                {
                    DeleteItem(items[i]);
                }
                ItemsRemoved?.Invoke(this, new ItemsEventArgs(itemsToDelete));
                ForceCurrentChange();
                Refresh();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Renames the current item.
        /// </summary>
        /// <param name="par">The parameter.</param>
        public virtual void Rename(string par)
        {
            // TempEntityName holds the edit. "Abort" restores it from Current.Name, and any other
            // value writes it to Current.Name. A null Current throws.
            if (TempEntityName != Current.Name)
            {
                if (par == "Abort")
                    TempEntityName = Current.Name;
                else
                    Current.Name = TempEntityName;
            }
        }

        /// <summary>
        /// Navigations the pop.
        /// </summary>
        /// <param name="ViewName">Name of the view.</param>
        public override async void NavigationPop(string ViewName)
        {
            // The base CanSave always returns true, so the save alert is shown on every pop unless
            // an override says otherwise.
            if (CanSave())
            {
                await ShowSaveAlert();
            }
        }

        /// <summary>
        /// Shows the save alert.
        /// </summary>
        public virtual async Task ShowSaveAlert()
        {
        }

        /// <summary>
        /// Determines whether this instance can save the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        ///   <c>true</c> if this instance can save the specified item; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool CanSave(object item = null)
        {
            try
            {
                return true;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Saves the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public virtual void Save(object item = null)
        {
            // Only Current is saved, and only when no item is passed. The update is not awaited.
            if (item == null)
            {
                gar.UpdateAsync(Current.ID, Current);
            }
        }

        /// <summary>
        /// Forces the current change.
        /// </summary>
        public void ForceCurrentChange()
        {
            var currentStored = Current;
            // The selection is bounced through Default so that the Current setter fires twice. If
            // Current already equals Default, neither assignment raises anything.
            Current = Default;
            Current = currentStored;
        }

        /// <summary>
        /// Rolls the back.
        /// </summary>
        public void RollBack()
        {
            var context = App.Container.Resolve<MatrixDBContext>();
            // The list is materialised first, because changing entry states would otherwise alter
            // the sequence being iterated.
            var changedEntries = context.ChangeTracker.Entries().Where(x => x.State != EntityState.Unchanged).ToList();
            foreach (var entry in changedEntries)
            {
                switch (entry.State)
                {
                    case EntityState.Modified:
                        // Modified entries get their original values back and are then reloaded
                        // from the store.
                        entry.CurrentValues.SetValues(entry.OriginalValues);
                        entry.State = EntityState.Unchanged;
                        context.Entry(entry.Entity).Reload();
                        break;

                    case EntityState.Added:
                        // Added entries are only detached. They were never stored, so there is
                        // nothing to restore.
                        entry.State = EntityState.Detached;
                        context.Entry(entry.Entity).Reload();
                        break;

                    case EntityState.Deleted:
                        // Deleted entries are marked Unchanged again and then reloaded.
                        entry.State = EntityState.Unchanged;
                        context.Entry(entry.Entity).Reload();
                        break;
                }
            }
        }

        #endregion CRUD

        #region VIRTUAL

        /// <summary>
        /// Called when [current change].
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        public virtual void OnCurrentChange(T oldValue, T newValue)
        {
        }

        /// <summary>
        /// Called when [property current change].
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="propertyName">Name of the property.</param>
        public virtual void OnPropertyCurrentChange(T entity, string propertyName)
        {
            // An ID change on an item is reported as a Current change, with a null old value.
            if (propertyName == "ID") OnCurrentChange(default, entity);
            object val = entity.GetType().GetProperty(propertyName)?.GetValue(entity);
            OnParentNotify(new ParentNotifierEventargs() { Entity = entity, NewValue = val, PropertyName = propertyName });
        }

        #endregion VIRTUAL

        /// <summary>
        /// Notifies Parent
        /// </summary>
        private ParentNotifierEventHandler parentNotifyEventHandler;

        /// <summary>
        /// Called when [parent notify].
        /// </summary>
        /// <param name="e">The <see cref="ParentNotifierEventargs"/> instance containing the event data.</param>
        public virtual void OnParentNotify(ParentNotifierEventargs e)
        {
            if (parentNotifyEventHandler != null)
                parentNotifyEventHandler(this, e);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
