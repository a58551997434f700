/*
 * Defines observable model entities whose property setters store a changed value and then report
 * it through OnPropertyChanged. OnPropertyChanged raises PropertyChanged, then
 * CustomPropertyChanged with the old value, then the ActionChange callback. Any exception from
 * these handlers is swallowed. EntityBase holds the shared layout, identity, error and tag state
 * plus a reflection-based Clone. Structure owns a collection of Grid objects and controller scan
 * settings, and each Grid owns cell containers, plugins, size limits and a zoom level. A Grid's
 * zoom is kept both as text and as a factor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Matrix.Shared.Enums;
using Matrix.Shared.Utility;
using Newtonsoft.Json;

namespace Matrix.Shared.Models
{
	/// <summary>
	/// Nearly every setter here follows one pattern: capture the old value, compare it with !=,
	/// assign, then call OnPropertyChanged. CallerMemberName fills in the property name, and
	/// assigning an equal value raises nothing.
	/// </summary>
	public class EntityBase : INotifyPropertyChanged, IEditableObject, IDisposable, ICloneable
	{
		/// <summary>
		/// Width and height start at 180.0, while X and Y start as null until a position is
		/// assigned.
		/// </summary>
		private double? _H = 180.0;

		private double? _W = 180.0;

		private double? _Y;

		private double? _X;

		private string? _ID;

		private string? _Name;

		private string? _previewImage;

		private string? _EntityBackgroundColor;

		private string? _EntityBackgroundImage;

		private DateTime? _CreationDate;

		private int _ZIndex;

		private object? _ViewModel;

		private bool _IsEntitySelected;

		private bool _HasErrors;

		private bool _isactive;

		/// <summary>
		/// Callback invoked after both events on every notification, with this entity and the
		/// changed property's name.
		/// </summary>
		private Action<EntityBase, string>? _ActionChange;

		/// <summary>
		/// Messages keyed by column or property name, read by the string indexer. The indexer reads
		/// this dictionary directly, so it needs Errors to be non-null.
		/// </summary>
		private Dictionary<string, List<string>>? _Errors = new Dictionary<string, List<string>>();

		private Dictionary<string, List<object>>? _Tags = new Dictionary<string, List<object>>();

		/// <summary>
		/// Private delegate fields behind the explicit event accessors, so that OnPropertyChanged
		/// and OnPropertyChanging can invoke them directly.
		/// </summary>
		private CustomPropertyChangedEventHandler? customPropertyChanged;

		private PropertyChangedEventHandler? propertyChanging;

		private PropertyChangedEventHandler? propertyChanged;

		private EventHandler<DataErrorsChangedEventArgs>? errorsChanged;

		public double? H
		{
			get
			{
				return _H;
			}
			set
			{
				double? oldValue = _H;
				// Nullable comparison counts null-to-value and value-to-null as changes, while
				// null-to-null is equal and raises nothing.
				if (_H != value)
				{
					_H = value;
					OnPropertyChanged(oldValue);
				}
			}
		}

		public double? W
		{
			get
			{
				return _W;
			}
			set
			{
				double? oldValue = _W;
				if (_W != value)
				{
					_W = value;
					OnPropertyChanged(oldValue);
				}
			}
		}

		public double? Y
		{
			get
			{
				return _Y;
			}
			set
			{
				double? oldValue = _Y;
				if (_Y != value)
				{
					_Y = value;
					OnPropertyChanged(oldValue);
				}
			}
		}

		public double? X
		{
			get
			{
				return _X;
			}
			set
			{
				double? oldValue = _X;
				if (_X != value)
				{
					_X = value;
					OnPropertyChanged(oldValue);
				}
			}
		}

		/// <summary>
		/// Returns a new random GUID in its default hyphenated 36-character form; it does not
		/// assign ID.
		/// </summary>
		public string GenerateId()
		{
			Guid guid = Guid.NewGuid();
			return guid.ToString() ?? "";
		}

		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public string? ID
		{
			get
			{
				return _ID;
			}
			set
			{
				string? oldValue = _ID;
				if (_ID != value)
				{
					_ID = value;
					OnPropertyChanged(oldValue);
				}
			}
		}

		public string? Name
		{
			get
			{
				return _Name;
			}
			set
			{
				string? oldValue = _Name;
				if (_Name != value)
				{
					_Name = value;
					OnPropertyChanged(oldValue);
				}
			}
		}

		public string? PreviewImage
		{
			get
			{
				return _previewImage;
			}
			set
			{
				string? oldValue = _previewImage;
				if (_previewImage != value)
				{
					_previewImage = value;
					OnPropertyChanged(oldValue);
				}
			}
		}

		public string? EntityBackgroundColor
		{
			get
			{
				return _EntityBackgroundColor;
			}
			set
			{
				string? oldValue = _EntityBackgroundColor;
				if (_EntityBackgroundColor != value)
				{
					_EntityBackgroundColor = value;
					OnPropertyChanged(oldValue);
				}
			}
		}

		public string? EntityBackgroundImage
		{
			get
			{
				return _EntityBackgroundImage;
			}
			set
			{
				string? oldValue = _EntityBackgroundImage;
				if (_EntityBackgroundImage != value)
				{
					_EntityBackgroundImage = value;
					OnPropertyChanged(oldValue);
				}
			}
		}

		public DateTime? CreationDate
		{
			get
			{
				return _CreationDate;
			}
			set
			{
				DateTime? oldValue = _CreationDate;
				if (_CreationDate != value)
				{
					_CreationDate = value;
					OnPropertyChanged(oldValue);
				}
			}
		}

		public int ZIndex
		{
			get
			{
				return _ZIndex;
			}
			set
			{
				int oldValue = _ZIndex;
				if (_ZIndex != value)
				{
					_ZIndex = value;
					OnPropertyChanged(oldValue);
				}
			}
		}

		/// <summary>
		/// Excluded from database mapping and from Json.NET serialization, so it only lives in
		/// memory alongside the entity.
		/// </summary>
		[NotMapped]
		[JsonIgnore]
		public object? ViewModel
		{
			get
			{
				return _ViewModel;
			}
			set
			{
				object? viewModel = _ViewModel;
				if (_ViewModel != value)
				{
					_ViewModel = value;
					OnPropertyChanged(viewModel);
				}
			}
		}

		/// <summary>
		/// Auto-property, so changing JumpType raises no notification.
		/// </summary>
		public JumpTypeEnum JumpType { get; set; }

		[NotMapped]
		public bool IsEntitySelected
		{
			get
			{
				return _IsEntitySelected;
			}
			set
			{
				bool isEntitySelected = _IsEntitySelected;
				if (_IsEntitySelected != value)
				{
					_IsEntitySelected = value;
					OnPropertyChanged(isEntitySelected);
				}
			}
		}

		/// <summary>
		/// A plain flag set by callers; nothing here derives it from the Errors dictionary.
		/// </summary>
		[NotMapped]
		public bool HasErrors
		{
			get
			{
				return _HasErrors;
			}
			set
			{
				bool flag = _HasErrors;
				if (_HasErrors != value)
				{
					_HasErrors = value;
					OnPropertyChanged(flag);
				}
			}
		}

		[NotMapped]
		public Action<EntityBase, string>? ActionChange
		{
			get
			{
				return _ActionChange;
			}
			set
			{
				Action<EntityBase, string>? actionChange = _ActionChange;
				if (_ActionChange != value)
				{
					_ActionChange = value;
					OnPropertyChanged(actionChange);
				}
			}
		}

		[NotMapped]
		public Dictionary<string, List<string>>? Errors
		{
			get
			{
				return _Errors;
			}
			set
			{
				Dictionary<string, List<string>>? errors = _Errors;
				if (_Errors != value)
				{
					_Errors = value;
					OnPropertyChanged(errors);
				}
			}
		}

		[NotMapped]
		public Dictionary<string, List<object>>? Tags
		{
			get
			{
				return _Tags;
			}
			set
			{
				Dictionary<string, List<object>>? tags = _Tags;
				if (_Tags != value)
				{
					_Tags = value;
					OnPropertyChanged(tags);
				}
			}
		}

		public event CustomPropertyChangedEventHandler? CustomPropertyChanged
		{
			add
			{
				customPropertyChanged = (CustomPropertyChangedEventHandler?)Delegate.Combine(customPropertyChanged, value);
			}
			remove
			{
				customPropertyChanged = (CustomPropertyChangedEventHandler?)Delegate.Remove(customPropertyChanged, value);
			}
		}

		public event PropertyChangedEventHandler? PropertyChanging
		{
			add
			{
				propertyChanging = (PropertyChangedEventHandler?)Delegate.Combine(propertyChanging, value);
			}
			remove
			{
				propertyChanging = (PropertyChangedEventHandler?)Delegate.Remove(propertyChanging, value);
			}
		}

		public event PropertyChangedEventHandler? PropertyChanged
		{
			add
			{
				propertyChanged = (PropertyChangedEventHandler?)Delegate.Combine(propertyChanged, value);
			}
			remove
			{
				propertyChanged = (PropertyChangedEventHandler?)Delegate.Remove(propertyChanged, value);
			}
		}

		public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged
		{
			add
			{
				errorsChanged = (EventHandler<DataErrorsChangedEventArgs>?)Delegate.Combine(errorsChanged, value);
			}
			remove
			{
				errorsChanged = (EventHandler<DataErrorsChangedEventArgs>?)Delegate.Remove(errorsChanged, value);
			}
		}

		/// <summary>
		/// Raises PropertyChanging with the name only; oldValue is accepted but not passed to
		/// handlers, and a null name raises nothing.
		/// </summary>
		public virtual void OnPropertyChanging(object? oldValue, [CallerMemberName] string? propertyName = null)
		{
			try
			{
				if (propertyName != null)
				{
					this.propertyChanging?.Invoke(this, new PropertyChangedEventArgs(propertyName));
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Order matters: PropertyChanged, then CustomPropertyChanged, then ActionChange. Because
		/// one try block wraps all three, a throwing PropertyChanged handler silently skips the
		/// custom event and the callback.
		/// </summary>
		public virtual void OnPropertyChanged(object? oldValue = null, [CallerMemberName] string? propertyName = null)
		{
			try
			{
				if (propertyName != null)
				{
					this.propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
					// The new value is passed as null, so handlers that need it read the property
					// back from the entity.
					this.customPropertyChanged?.Invoke(this, new CustomPropertyChangedEventArgs(propertyName, oldValue, null));
					if (ActionChange != null)
					{
						ActionChange(this, propertyName);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Stores a changed value and raises OnPropertyChanged with the old one, as the setters above
		/// do.
		/// </summary>
		protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
		{
			// Default equality compares strings by value and other reference types by Equals,
			// which is reference identity unless overridden.
			if (EqualityComparer<T>.Default.Equals(field, value))
				return;
			var oldValue = field;
			field = value;
			OnPropertyChanged(oldValue, propertyName);
		}

		/// <summary>
		/// Removes every PropertyChanged subscriber whose method name matches eh's Method.Name,
		/// regardless of target object. For example, two views subscribing methods both named
		/// OnChanged are removed together. Returns true if at least one was removed. eh must expose
		/// a Method member at run time.
		/// </summary>
		public virtual bool RemovePropertyChangedHandler(object eh)
		{
			bool result = false;
			if (propertyChanged != null)
			{
				dynamic val = ((dynamic)eh).Method.Name;
				Delegate[] invocationList = propertyChanged.GetInvocationList();
				// Loops over a snapshot invocation list, so unsubscribing inside the loop does not
				// disturb the iteration.
				foreach (Delegate del in invocationList)
				{
					if (val == del.Method.Name)
					{
						result = true;
						propertyChanged -= (PropertyChangedEventHandler)del;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The IEditableObject hooks do nothing here; subclasses override them to add edit
		/// transactions.
		/// </summary>
		public virtual void BeginEdit()
		{
		}

		public virtual void CancelEdit()
		{
		}

		public virtual void EndEdit()
		{
		}

		/// <summary>
		/// Builds a new instance through the public parameterless constructor, then copies each
		/// public property value from this object. The copy is shallow, so collections, Errors,
		/// Tags and ActionChange are shared with the original. Properties that cannot be read or
		/// written, such as the indexer or getter-only members, throw and are skipped. Each copy
		/// goes through the clone's setters, so notifications fire on the clone.
		/// </summary>
		public virtual object Clone()
		{
			object? value = Activator.CreateInstance(GetType());
			PropertyInfo[] properties = GetType().GetProperties();
			foreach (PropertyInfo property in properties)
			{
				try
				{
					object? value2 = property.GetValue(this);
					property.SetValue(value, value2);
				}
				catch (Exception)
				{
				}
			}
			return value;
		}

		/// <summary>
		/// Returns an empty string when the column has no entry, the first message when it has one,
		/// and null when its list is empty.
		/// </summary>
		public string? this[string columnName]
		{
			get
			{
				if (!Errors.Keys.Contains(columnName))
				{
					return string.Empty;
				}
				return Errors[columnName].FirstOrDefault();
			}
		}

		/// <summary>
		/// Returns Name as is, so an unnamed entity yields null.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}

		public virtual void Dispose()
		{
		}

		/// <summary>
		/// Setting IsActive raises no notification.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return _isactive;
			}
			set
			{
				_isactive = value;
			}
		}
	}
	/// <summary>
	/// A top-level entity holding its grids, a style reference, owner links and how a controller
	/// scans cells. Scan mode and selection type start at Default, and one cell is scanned per
	/// step.
	/// </summary>
	public class Structure : EntityBase
	{
		public enum ScanMode
		{
			Manual = 0,
			Automatic = 1,
			Default = 2
		}

		public enum SelectionType
		{
			Sequential = 0,
			Row = 1,
			Column = 2,
			Default = 3
		}

		private ScanMode _ControllerScanMode = ScanMode.Default;

		private SelectionType _ControllerSelectionType = SelectionType.Default;

		private int _NumberOfCellOnScan = 1;

		private string? _Style_ID;

		private TableSource<Grid>? _Grids;

		private string? _startingGridID;

		public string? Style_ID
		{
			get
			{
				return _Style_ID;
			}
			set
			{
				string? oldValue = _Style_ID;
				if (_Style_ID != value)
				{
					_Style_ID = value;
					OnPropertyChanged(oldValue);
				}
			}
		}

		/// <summary>
		/// Plain auto-properties with no notification; nothing here keeps them in step with
		/// ParentUser or ParentStructureSet.
		/// </summary>
		public string? ParentUserId { get; set; }

		public string? ParentStructureSetId { get; set; }

		/// <summary>
		/// Left out of JSON, so serialized structures carry no grids.
		/// </summary>
		[JsonIgnore]
		public TableSource<Grid>? Grids
		{
			get
			{
				return _Grids;
			}
			set
			{
				TableSource<Grid>? grids = _Grids;
				if (_Grids != value)
				{
					_Grids = value;
					OnPropertyChanged(grids);
				}
			}
		}

		public User? ParentUser { get; set; }

		public StructureSet? ParentStructureSet { get; set; }

		public ScanMode ControllerScanMode
		{
			get
			{
				return _ControllerScanMode;
			}
			set
			{
				ScanMode controllerScanMode = _ControllerScanMode;
				if (_ControllerScanMode != value)
				{
					_ControllerScanMode = value;
					OnPropertyChanged(controllerScanMode);
				}
			}
		}

		public SelectionType ControllerSelectionType
		{
			get
			{
				return _ControllerSelectionType;
			}
			set
			{
				SelectionType controllerSelectionType = _ControllerSelectionType;
				if (_ControllerSelectionType != value)
				{
					_ControllerSelectionType = value;
					OnPropertyChanged(controllerSelectionType);
				}
			}
		}

		public int NumberOfCellOnScan
		{
			get
			{
				return _NumberOfCellOnScan;
			}
			set
			{
				int numberOfCellOnScan = _NumberOfCellOnScan;
				if (_NumberOfCellOnScan != value)
				{
					_NumberOfCellOnScan = value;
					OnPropertyChanged(numberOfCellOnScan);
				}
			}
		}

		public string? StartingGridID
		{
			get
			{
				return _startingGridID;
			}
			set
			{
				string? startingGridID = _startingGridID;
				if (_startingGridID != value)
				{
					_startingGridID = value;
					OnPropertyChanged(startingGridID);
				}
			}
		}

		/// <summary>
		/// Goes through the Grids setter, so a notification fires before anyone can have
		/// subscribed.
		/// </summary>
		public Structure()
		{
			Grids = new TableSource<Grid>(null);
		}
	}
	/// <summary>
	/// A grid within a structure, with its cell containers, execution plugins, row and column
	/// counts, type, position and zoom. The zoom is kept both as text and as GridZoomFactor.
	/// </summary>
	public class Grid : EntityBase, ICloneable
	{
		private Matrix.Shared.Enums.GridType gridType;

		private Matrix.Shared.Enums.GridPosition gridPosition = Matrix.Shared.Enums.GridPosition.Center;

		private double _GridZoomFactor = 1.0;

		private string? _Structure_ID;

		private Structure? _Structure;

		private TableSource<CellContainer>? _CellContainers;

		private TableSource<ExecutionPlugin>? _ExecutionPlugins;

		/// <summary>
		/// Zoom text in the form "&lt;number&gt; %"; the default "100 %" matches the default factor
		/// 1.0.
		/// </summary>
		private string? gridZoomPercentage = "100 %";

		private bool _isStartingGrid;

		private int _MinimumRows = 10;

		private int _MinimumColumns = 15;

		private int _Rows;

		private int _Columns;

		private int _ActivateRowColumns;

		private string? _SpacingType = "Small";

		[ForeignKey("Structure_ID")]
		public string? Structure_ID
		{
			get
			{
				return _Structure_ID;
			}
			set
			{
				string? oldValue = _Structure_ID;
				if (_Structure_ID != value)
				{
					_Structure_ID = value;
					OnPropertyChanged(oldValue);
				}
			}
		}

		[JsonIgnore]
		public Structure? Structure
		{
			get
			{
				return _Structure;
			}
			set
			{
				Structure? structure = _Structure;
				if (_Structure != value)
				{
					_Structure = value;
					OnPropertyChanged(structure);
				}
			}
		}

		[JsonIgnore]
		public TableSource<CellContainer>? CellContainers
		{
			get
			{
				return _CellContainers;
			}
			set
			{
				TableSource<CellContainer>? cellContainers = _CellContainers;
				if (_CellContainers != value)
				{
					_CellContainers = value;
					OnPropertyChanged(cellContainers);
				}
			}
		}

		[JsonIgnore]
		public TableSource<ExecutionPlugin>? ExecutionPlugins
		{
			get
			{
				return _ExecutionPlugins;
			}
			set
			{
				TableSource<ExecutionPlugin>? executionPlugins = _ExecutionPlugins;
				if (_ExecutionPlugins != value)
				{
					_ExecutionPlugins = value;
					OnPropertyChanged(executionPlugins);
				}
			}
		}

		public Matrix.Shared.Enums.GridType GridType
		{
			get
			{
				return gridType;
			}
			// Switching to Texting resets zoom to "100 %" after the field is assigned, so the
			// GridZoomPercentage guard accepts it. The zoom notifications fire before the GridType
			// notification.
			set
			{
				Matrix.Shared.Enums.GridType gridType = this.gridType;
				if (this.gridType != value)
				{
					this.gridType = value;
					if (this.gridType == Matrix.Shared.Enums.GridType.Texting)
					{
						GridZoomPercentage = "100 %";
					}
					OnPropertyChanged(gridType);
				}
			}
		}

		public Matrix.Shared.Enums.GridPosition GridPosition
		{
			get
			{
				return gridPosition;
			}
			set
			{
				Matrix.Shared.Enums.GridPosition gridPosition = this.gridPosition;
				if (this.gridPosition != value)
				{
					this.gridPosition = value;
					OnPropertyChanged(gridPosition);
				}
			}
		}

		public double GridZoomFactor
		{
			get
			{
				return _GridZoomFactor;
			}
			set
			{
				double gridZoomFactor = _GridZoomFactor;
				if (_GridZoomFactor != value)
				{
					_GridZoomFactor = value;
					OnPropertyChanged(gridZoomFactor);
				}
			}
		}

		public string? GridZoomPercentage
		{
			get
			{
				return gridZoomPercentage;
			}
			set
			{
				// Only ComputerControl grids accept any zoom text, and Texting grids accept "100
				// %" alone. For example, "150 %" on a Texting grid is silently ignored.
				if (!((value == "100 %" && GridType == Matrix.Shared.Enums.GridType.Texting) || GridType == Matrix.Shared.Enums.GridType.ComputerControl))
				{
					return;
				}
				bool flag = gridZoomPercentage != value;
				if (flag)
				{
					string? oldValue = gridZoomPercentage;
					gridZoomPercentage = value;
					// Takes the text before the first space as an integer: "150 %" gives 150 and a
					// factor of 1.5. Text that fails to parse, or null, leaves result at 0 and
					// sets the factor to 0.
					int.TryParse(GridZoomPercentage?.Split(new char[1] { ' ' })[0], out var result);
					// Setting GridZoomFactor directly does not update this text; only this path
					// keeps the two in step.
					GridZoomFactor = result / 100.0;
					if (flag)
					{
						OnPropertyChanged(oldValue);
					}
				}
			}
		}

		public bool IsStartingGrid
		{
			get
			{
				return _isStartingGrid;
			}
			set
			{
				bool isStartingGrid = _isStartingGrid;
				if (_isStartingGrid != value)
				{
					_isStartingGrid = value;
					OnPropertyChanged(isStartingGrid);
				}
			}
		}

		public int MinimumRows
		{
			get
			{
				return _MinimumRows;
			}
			set
			{
				int minimumRows = _MinimumRows;
				if (_MinimumRows != value)
				{
					_MinimumRows = value;
					OnPropertyChanged(minimumRows);
				}
			}
		}

		public int MinimumColumns
		{
			get
			{
				return _MinimumColumns;
			}
			set
			{
				int minimumColumns = _MinimumColumns;
				if (_MinimumColumns != value)
				{
					_MinimumColumns = value;
					OnPropertyChanged(minimumColumns);
				}
			}
		}

		public int Rows
		{
			get
			{
				return _Rows;
			}
			set
			{
				int rows = _Rows;
				if (_Rows != value)
				{
					_Rows = value;
					OnPropertyChanged(rows);
				}
			}
		}

		public int Columns
		{
			get
			{
				return _Columns;
			}
			set
			{
				int columns = _Columns;
				if (_Columns != value)
				{
					_Columns = value;
					OnPropertyChanged(columns);
				}
			}
		}

		public int ActivateRowColumns
		{
			get
			{
				return _ActivateRowColumns;
			}
			set
			{
				int activateRowColumns = _ActivateRowColumns;
				if (_ActivateRowColumns != value)
				{
					_ActivateRowColumns = value;
					OnPropertyChanged(activateRowColumns);
				}
			}
		}

		public string? SpacingType
		{
			get
			{
				return _SpacingType;
			}
			set
			{
				string? spacingType = _SpacingType;
				if (_SpacingType != value)
				{
					_SpacingType = value;
					OnPropertyChanged(spacingType);
				}
			}
		}

		/// <summary>
		/// Starts with empty collections, then sets Rows to 10 and Columns to 15 from the minimums,
		/// each raising a notification. ActivateRowColumns already holds 0, so setting it raises
		/// nothing.
		/// </summary>
		public Grid()
		{
			CellContainers = new TableSource<CellContainer>(null);
			ExecutionPlugins = new TableSource<ExecutionPlugin>(null);
			Rows = MinimumRows;
			Columns = MinimumColumns;
			ActivateRowColumns = 0;
		}
	}
}
