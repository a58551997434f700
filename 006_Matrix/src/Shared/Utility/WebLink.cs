/*
 * Bindable web link with a title, an address and two image strings. Each setter ignores an
 * assignment equal to the current value. Otherwise it stores the value and raises PropertyChanged
 * with the property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Matrix.Shared.Utility
{
	public class WebLink : INotifyPropertyChanged
	{
		private string _title;
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				if (_title == value)
				{
					return;
				}
				_title = value;
				NotifyPropertyChanged(nameof(Title));
			}
		}

		private string _uri;
		public string Uri
		{
			get
			{
				return _uri;
			}
			set
			{
				if (_uri == value)
				{
					return;
				}
				_uri = value;
				NotifyPropertyChanged(nameof(Uri));
			}
		}

		private string _image;
		public string Image
		{
			get
			{
				return _image;
			}
			set
			{
				if (_image == value)
				{
					return;
				}
				_image = value;
				NotifyPropertyChanged(nameof(Image));
			}
		}

		private string _image2;
		public string Image2
		{
			get
			{
				return _image2;
			}
			set
			{
				if (_image2 == value)
				{
					return;
				}
				_image2 = value;
				NotifyPropertyChanged(nameof(Image2));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Handlers are read once through ?., so with no subscribers nothing is invoked.
		/// </summary>
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
