/*
 * Bindable description of one plugin work item: text fields, image paths, action and navigation
 * data, a type and suitability flags. Each setter ignores a value equal to the current one.
 * Otherwise it stores the value and raises PropertyChanged with the property's name, so bound
 * views refresh only on real changes. SuitableFor and the Is…Suitable flags are set independently,
 * and nothing here keeps them consistent.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Matrix.Shared.Utility
{
	public class PluginWorkItem : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Handlers are read once through ?., so with no subscribers nothing is invoked. Setters
		/// pass nameof explicitly, which gives the same name CallerMemberName would.
		/// </summary>
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private string _header;
		public string Header
		{
			get { return _header; }

			set
			{
				// String equality compares values, so assigning an identical string, or null over
				// null, raises no event.
				if (value == _header)
					return;

				_header = value;
				NotifyPropertyChanged(nameof(Header));
			}
		}

		private string _tags;
		public string Tags
		{
			get { return _tags; }

			set
			{
				if (value == _tags)
					return;

				_tags = value;
				NotifyPropertyChanged(nameof(Tags));
			}
		}

		private string _name;
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (value == _name)
				{
					return;
				}
				_name = value;
				NotifyPropertyChanged(nameof(Name));
			}
		}

		private string _imagePath;
		public string ImagePath
		{
			get
			{
				return _imagePath;
			}
			set
			{
				if (value == _imagePath)
				{
					return;
				}
				_imagePath = value;
				NotifyPropertyChanged(nameof(ImagePath));
			}
		}

		private string _imagePath2;
		public string ImagePath2
		{
			get
			{
				return _imagePath2;
			}
			set
			{
				if (value == _imagePath2)
				{
					return;
				}
				_imagePath2 = value;
				NotifyPropertyChanged(nameof(ImagePath2));
			}
		}

		/// <summary>
		/// Defaults to the text "Gray" instead of null, unlike the other string properties.
		/// </summary>
		private string _itemColor = "Gray";
		public string ItemColor
		{
			get
			{
				return _itemColor;
			}
			set
			{
				if (value == _itemColor)
				{
					return;
				}
				_itemColor = value;
				NotifyPropertyChanged(nameof(ItemColor));
			}
		}

		private string _description;
		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				if (value == _description)
				{
					return;
				}
				_description = value;
				NotifyPropertyChanged(nameof(Description));
			}
		}

		private string _actionType;
		public string ActionType
		{
			get
			{
				return _actionType;
			}
			set
			{
				if (value == _actionType)
				{
					return;
				}
				_actionType = value;
				NotifyPropertyChanged(nameof(ActionType));
			}
		}

		private string _actionvalue;
		public string ActionValue
		{
			get
			{
				return _actionvalue;
			}
			set
			{
				if (value == _actionvalue)
				{
					return;
				}
				_actionvalue = value;
				NotifyPropertyChanged(nameof(ActionValue));
			}
		}

		private string _pluginNamespace;
		public string PluginNamespace
		{
			get
			{
				return _pluginNamespace;
			}
			set
			{
				if (value == _pluginNamespace)
				{
					return;
				}
				_pluginNamespace = value;
				NotifyPropertyChanged(nameof(PluginNamespace));
			}
		}

		private string _navigationTarget;
		public string NavigationTarget
		{
			get
			{
				return _navigationTarget;
			}
			set
			{
				if (value == _navigationTarget)
				{
					return;
				}
				_navigationTarget = value;
				NotifyPropertyChanged(nameof(NavigationTarget));
			}
		}

		/// <summary>
		/// Members take the implicit values 0 to 4 in order. Auto is 0 and is what WorkItemType
		/// holds until it is assigned, and reordering the members changes their integer values.
		/// </summary>
		public enum WorkItemTypeEnum : int
		{
			Auto,
			Config,
			SubList,
			Hybrid,
			Action
		}

		private WorkItemTypeEnum _workItemType;
		public WorkItemTypeEnum WorkItemType
		{
			get
			{
				return _workItemType;
			}
			set
			{
				if (value == _workItemType)
				{
					return;
				}
				_workItemType = value;
				NotifyPropertyChanged(nameof(WorkItemType));
			}
		}

		/// <summary>
		/// Implicit values 0 to 2. All, being 0, is what SuitableFor holds until it is set.
		/// </summary>
		public enum SuitabilityEnum : int
		{
			All,
			Grid,
			Card
		}

		private SuitabilityEnum _suitableFor;
		public SuitabilityEnum SuitableFor
		{
			get
			{
				return _suitableFor;
			}
			set
			{
				if (value == _suitableFor)
				{
					return;
				}
				_suitableFor = value;
				NotifyPropertyChanged(nameof(SuitableFor));
			}
		}

		private string _pluginConfigurationViewModel;
		public string PluginConfigurationViewModel
		{
			get
			{
				return _pluginConfigurationViewModel;
			}
			set
			{
				if (value == _pluginConfigurationViewModel)
				{
					return;
				}
				_pluginConfigurationViewModel = value;
				NotifyPropertyChanged(nameof(PluginConfigurationViewModel));
			}
		}

		/// <summary>
		/// IsControl, IsShortcut and IsActive start false, the bool default, unlike the flags that
		/// follow.
		/// </summary>
		private bool _isControl;
		public bool IsControl
		{
			get
			{
				return _isControl;
			}
			set
			{
				if (value == _isControl)
				{
					return;
				}
				_isControl = value;
				NotifyPropertyChanged(nameof(IsControl));
			}
		}

		private bool _isShortcut;
		public bool IsShortcut
		{
			get
			{
				return _isShortcut;
			}
			set
			{
				if (value == _isShortcut)
				{
					return;
				}
				_isShortcut = value;
				NotifyPropertyChanged(nameof(IsShortcut));
			}
		}

		private bool _isActive;
		public bool IsActive
		{
			get
			{
				return _isActive;
			}
			set
			{
				if (value == _isActive)
				{
					return;
				}
				_isActive = value;
				NotifyPropertyChanged(nameof(IsActive));
			}
		}

		/// <summary>
		/// This flag, the next two flags and Erasable all start true, so a new item counts as
		/// suitable and erasable until a setter clears them.
		/// </summary>
		private bool _isGridSuitable = true;
		public bool IsGridSuitable
		{
			get
			{
				return _isGridSuitable;
			}
			set
			{
				if (value == _isGridSuitable)
				{
					return;
				}
				_isGridSuitable = value;
				NotifyPropertyChanged(nameof(IsGridSuitable));
			}
		}

		private bool _isCellFolderSuitable = true;
		public bool IsCellFolderSuitable
		{
			get
			{
				return _isCellFolderSuitable;
			}
			set
			{
				if (value == _isCellFolderSuitable)
				{
					return;
				}
				_isCellFolderSuitable = value;
				NotifyPropertyChanged(nameof(IsCellFolderSuitable));
			}
		}

		private bool _isCellSuitable = true;
		public bool IsCellSuitable
		{
			get
			{
				return _isCellSuitable;
			}
			set
			{
				if (value == _isCellSuitable)
				{
					return;
				}
				_isCellSuitable = value;
				NotifyPropertyChanged(nameof(IsCellSuitable));
			}
		}

		private bool _erasable = true;
		public bool Erasable
		{
			get
			{
				return _erasable;
			}
			set
			{
				if (value == _erasable)
				{
					return;
				}
				_erasable = value;
				NotifyPropertyChanged(nameof(Erasable));
			}
		}
	}
}
