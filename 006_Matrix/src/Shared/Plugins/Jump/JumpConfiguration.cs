/*
 * Holds jump settings: JumpInfo raises PropertyChanged only when a setter receives a different
 * value, and JumpConfiguration owns one JumpInfo and forwards each of its property-name
 * notifications to the base class's OnPropertyChanged. Replacing the JumpInfo itself calls
 * OnPropertyChanged with the previous instance rather than a name.
 */
using System.Collections.Generic;
using System.ComponentModel;
namespace Matrix.Shared.Plugins.Jump
{
	public class JumpConfiguration: ConfigBase
	{
		private JumpInfo _jumpInfo;
		public JumpInfo JumpInfo
		{
			get => _jumpInfo;
			set
			{
				// The previous instance is kept so it can still be passed to OnPropertyChanged
				// after the field is overwritten.
				var oldValue = _jumpInfo;
				if (oldValue != value)
				{
					_jumpInfo = value;
					OnPropertyChanged(oldValue);
				}
			}
		}
		public JumpConfiguration()
		{
			// On a new object the field is still null, so this always assigns a fresh JumpInfo
			// through the setter, which sees a change from null.
			JumpInfo = JumpInfo ?? new JumpInfo();
			// The handler is attached to the instance created here; a JumpInfo assigned later
			// through the setter is not subscribed by this code.
			JumpInfo.PropertyChanged += JumpInfo_PropertyChanged;
		}

		private void JumpInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Relays the inner name unchanged, so setting JumpInfo.Reverse reaches the base as
			// "Reverse".
			OnPropertyChanged(e.PropertyName);
		}
	}

	public class JumpInfo : IJump, INotifyPropertyChanged
	{
		#region Private Members

		private JumpType _jumpType;
		private bool _reverse;
		private bool _browseNext;
		private string _baseJumpId;
		private string _baseJumpEntityType;
		private double _idleTime;
		/// <summary>
		/// Starts empty, while the other two collections stay null until assigned.
		/// </summary>
		private Dictionary<string, string> _targetIdsList = new Dictionary<string, string>();
		private List<string> _browseToNextContainersList;
		private Dictionary<string, string> _browseDictionary;

		#endregion

		#region Public Members

		public JumpType JumpType
		{
			get => _jumpType;
			set
			{
				if (_jumpType == value) return;
				_jumpType = value;
				NotifyPropertyChanged();
			}
		}
		public bool Reverse
		{
			get => _reverse;
			set
			{
				if (_reverse == value) return;
				_reverse = value;
				NotifyPropertyChanged();
			}
		}
		public bool BrowseNext
		{
			get => _browseNext;
			set
			{
				if (_browseNext == value) return;
				_browseNext = value;
				NotifyPropertyChanged();
			}
		}
		public string BaseJumpId
		{
			get => _baseJumpId;
			set
			{
				if (_baseJumpId == value) return;
				_baseJumpId = value;
				NotifyPropertyChanged();
			}
		}
		public string BaseJumpEntityType
		{
			get => _baseJumpEntityType;
			set
			{
				if (_baseJumpEntityType == value) return;
				_baseJumpEntityType = value;
				NotifyPropertyChanged();
			}
		}
		public double IdleTime
		{
			get => _idleTime;
			set
			{
				// Exact double comparison, so any differing value, however small, notifies.
				if (_idleTime == value) return;
				_idleTime = value;
				NotifyPropertyChanged();
			}
		}
		/// <summary>
		/// Collection setters compare references, so adding or removing entries raises no
		/// notification; only assigning a different instance does.
		/// </summary>
		public Dictionary<string, string> TargetIdsList
		{
			get => _targetIdsList;
			set
			{
				if (_targetIdsList == value) return;
				_targetIdsList = value;
				NotifyPropertyChanged();
			}
		}
		public List<string> BrowseToNextContainersList
		{
			get => _browseToNextContainersList;
			set
			{
				if (_browseToNextContainersList == value) return;
				_browseToNextContainersList = value;
				NotifyPropertyChanged();
			}
		}
		public Dictionary<string, string> BrowseDictionary
		{
			get => _browseDictionary;
			set
			{
				if (_browseDictionary == value) return;
				_browseDictionary = value;
				NotifyPropertyChanged();
			}
		}

		#endregion

		#region NotifyPropertyChanged Methods

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills in the calling setter's name, so each property notifies under its
		/// own name without passing it.
		/// </summary>
		private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		#endregion
	}
}
