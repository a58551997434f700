/*
 * Settings for the DBrowser control: the link to open by default, a custom starting address, the
 * last address, search bar visibility and the last favourite index. Each setter returns without
 * effect when the value is unchanged. Otherwise it stores the new value and passes the previous
 * one to OnPropertyChanged, which ConfigBase provides.
 */
using MimeKit.Cryptography;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using System.Runtime.CompilerServices;

namespace Matrix.View.Controls.IControls.Internet.DBrowser
{
    public class DBrowserConf : ConfigBase
    {
        #region PROPERTIES

        WebLink? _selectedWebLink;
        public WebLink? SelectedWebLink
        { 
            get => _selectedWebLink; 
            set 
            {
                // Uses the != operator of WebLink, so whether two distinct objects count as equal
                // depends on that type.
                if (_selectedWebLink != value)
                {
                    WebLink? old = _selectedWebLink;
                    _selectedWebLink = value; 
                    OnPropertyChanged(old); 
                }
            } 
        }

        string? _startingCustomUri;
        public string? StartingCustomUri 
        { 
            get => _startingCustomUri; 
            set 
            {
                // String != compares content, so assigning an equal but separate string raises no
                // change.
                if (_startingCustomUri != value)
                {
                    string? old = _startingCustomUri;
                    _startingCustomUri = value; 
                    OnPropertyChanged(old);
                }
            }
        }

        string? _lastUri;
        public string? LastUri 
        {
            get => _lastUri; 
            set 
            {
                if (_lastUri != value)
                {
                    string? old = _lastUri;
                    _lastUri = value; 
                    OnPropertyChanged(old);
                }
            }
        }

        bool _isSearchBarVisible;
        public bool IsSearchBarVisible
        {
            get => _isSearchBarVisible;
            set
            {
                bool oldVal = _isSearchBarVisible;
                if (oldVal == value)
                    return;
                _isSearchBarVisible = value;
                OnPropertyChanged(oldVal);
            }
        }

        int _lastFavoriteItemIndex;
        public int LastFavoriteItemIndex
        {
            get => _lastFavoriteItemIndex;
            set
            {
                // Defaults to 0 until set; the old value is read before the check so it can be
                // passed on after the store.
                int oldVal = _lastFavoriteItemIndex;
                if (oldVal == value)
                    return;
                _lastFavoriteItemIndex = value;
                OnPropertyChanged(oldVal);
            }
        }

        #endregion

        /// <summary>
        /// Assigning through the property rather than the field raises OnPropertyChanged during
        /// construction, with null as the previous value.
        /// </summary>
        public DBrowserConf() : base() 
        {
            //the original selected web link is for the VM itself
            //to know (default) which website to open
            //it is not supposed to get modified in the config
            SelectedWebLink = new WebLink()
            {
                Title = "LastVisitedWebsite",
                Uri = null
            }; 
        }
    }
}
