/*
 * Holds one website entry: address, display name, image and whether it is allowed. Setters notify
 * through PropertyChanged only on a real change, and Update copies all four values from another
 * entry, backing the copy constructor.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Matrix.Shared.ViewModels
{
    /// <summary>
    /// Bindable website entry whose text fields start null and whose IsAllowed starts false.
    /// </summary>
    public class WebsitesInfo : INotifyPropertyChanged
    {
        private string _webSiteUri;
        private string _name;
        private string _image;
        private bool _isAllowed;

        public event PropertyChangedEventHandler PropertyChanged;

        public string WebsiteUri
        {
            get
            {
                return _webSiteUri;
            }
            set
            {
                // Equal values are ignored, so Update on identical entries raises no
                // notifications.
                if (_webSiteUri != value)
                {
                    _webSiteUri = value;
                    OnPropertyChanged();
                }
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged();
                }
            }
        }
        public string Image
        {
            get
            {
                return _image;
            }
            set
            {
                if (_image != value)
                {
                    _image = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool IsAllowed
		{
            get
            {
                return _isAllowed;
            }
            set
            {
                // Flipping the flag notifies bindings under the name IsAllowed.
                if (_isAllowed != value)
                {
                    _isAllowed = value;
                    OnPropertyChanged();
                }
            }
		}

		public WebsitesInfo()
        {
        }

		/// <summary>
		/// Copies all four values through Update; a null source leaves the new entry at its
		/// defaults.
		/// </summary>
		public WebsitesInfo(WebsitesInfo websitesInfo)
		{
			Update(websitesInfo);
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

		/// <summary>
		/// Returns true once all four values are copied and false when the source is null. If a
		/// setter throws, the exception is swallowed, the method returns false, and values assigned
		/// before it keep their new state.
		/// </summary>
		public bool Update(WebsitesInfo websitesInfo)
		{
			bool result = false;

			try
			{
				if (websitesInfo != null)
				{
					// Order of assignment is the order of the notifications subscribers receive.
					WebsiteUri = websitesInfo.WebsiteUri;
					Name = websitesInfo.Name;
                    Image = websitesInfo.Image;
					IsAllowed = websitesInfo.IsAllowed;

					result = true;
				}
			}
			catch (Exception ex)
			{
				var exceptionMessage = "Exception catched on WebsitesInfo.Update(...): " + ex.Message;
			}

			return result;
		}


	}
}
