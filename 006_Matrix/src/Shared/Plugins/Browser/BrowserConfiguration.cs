/*
 * Holds a navigation URI as a configuration value on ConfigBase and raises a change notification
 * when it changes.
 */
using Matrix.Shared.Utility;
using System.Xml.Serialization;
using Xamarin.Forms;

namespace Matrix.Shared.Plugins.Browser
{
    public class BrowserConfiguration : ConfigBase
    {
        private string _navigationUri;
        public string NavigationUri
        {
            get
            {
                return _navigationUri;
            }
            set
            {
                // The comparison skips the notification when the same string is assigned again.
                if (value != _navigationUri)
                {
                    _navigationUri = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
