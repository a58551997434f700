/*
 * Bindable remote-control model. Name, IsDefault and Emitter raise PropertyChanged only on change,
 * RemoteButtons raises on every assignment, and Id and DeviceType raise nothing. Update copies
 * another instance onto this one and also serves the copy constructor.
 */
using Matrix.Shared.Enums;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Matrix.Shared.Utility
{
	public class RemoteControl : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public RemoteControl()
		{
			// The backing field is still null here, so a new empty collection is always assigned.
			RemoteButtons = RemoteButtons ?? new ObservableCollection<GenericDeviceItem>();
		}

		/// <summary>
		/// Emitter and RemoteButtons end up as the same objects as the source's. A null source
		/// leaves every property at its default, including a null RemoteButtons.
		/// </summary>
		public RemoteControl(RemoteControl remoteControl, bool canCopyId = false)
		{
			Update(remoteControl, canCopyId);
		}

		public string Id { get; set; }

		private string _name;
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (_name == value)
				{
					return;
				}
				_name = value;
				NotifyPropertyChanged();
			}
		}

		public HomeDevicesEnum DeviceType { get; set; }

		private bool _isDefault;
		public bool IsDefault
		{
			get
			{
				return _isDefault;
			}
			set
			{
				if (_isDefault == value)
				{
					return;
				}
				_isDefault = value;
				NotifyPropertyChanged();
			}
		}

		private EmitterDevice _emitter;
		public EmitterDevice Emitter
		{
			get
			{
				return _emitter;
			}
			set
			{
				if (_emitter == value)
				{
					return;
				}
				_emitter = value;
				NotifyPropertyChanged();
			}
		}

		private ObservableCollection<GenericDeviceItem> _remoteButtons;
		public ObservableCollection<GenericDeviceItem> RemoteButtons
		{
			get
			{
				return _remoteButtons;
			}
			set
			{
				_remoteButtons = value;
				NotifyPropertyChanged();
			}
		}

		/// <summary>
		/// Returns false for a null source, or for an exception partway through, which may leave
		/// some properties already changed.
		/// </summary>
		public bool Update(RemoteControl remoteControl, bool canUpdateId = false)
		{
			bool ret = false;
			try
			{
				if (remoteControl != null)
				{
					if (canUpdateId)
					{
						Id = remoteControl.Id;
					}
					Name = remoteControl.Name;
					DeviceType = remoteControl.DeviceType;
					IsDefault = remoteControl.IsDefault;
					Emitter = remoteControl.Emitter;
					RemoteButtons = remoteControl.RemoteButtons;
					ret = true;
				}
			}
			catch (Exception ex)
			{
				_ = "Exception catched on RemoteControl.Update(...): " + ex.Message;
			}
			return ret;
		}
	}
}
