/*
 * Holds a user profile. It stores a required Username, gender, scan period, profile, settings,
 * language and theme values, an e-mail address checked by a pattern, and a password with a
 * protection flag. It also keeps the user's structure sets and structures. Every scalar setter
 * goes through the base SetProperty. The constructor gives each new user a TableSource of
 * structure sets, while Structures stays null until it is assigned.
 */
using System.Collections.Generic;

using System.ComponentModel.DataAnnotations;

namespace Matrix.Shared.Models
{
    public class User : EntityBase
    {
        #region Private properties...

        private string _userName;
        private TableSource<StructureSet> _structureSets;

        private Gender _userGender;
        private int _switchScanPeriod;
        private string _ProfilePathID = null;
        private string _userSettings = null;
        private string _userLanguage = null;
        private string _emailAddress = null;
        private string _password = null;
        private bool _isPasswordProtected = false;
        private string _favouriteTheme = null;
        private bool _isFavoriteUser = false;
        private string _startingSetID;
        private bool _breadCrumbsOpen;

        #endregion

        #region Getters Setters...
        /// <summary>
        /// A null or empty Username fails data-annotation validation with this error message.
        /// </summary>
        [Required(ErrorMessage = "Name cannot be empty!")]
        public string Username { get { return _userName; } set => SetProperty(ref _userName, value); }
        public TableSource<StructureSet> StructureSets { get { return _structureSets; } set => SetProperty(ref _structureSets, value); }

        public Gender UserGender { get { return _userGender; } set => SetProperty(ref _userGender, value); }
        public int SwitchScanPeriod { get { return _switchScanPeriod; } set => SetProperty(ref _switchScanPeriod, value); }
        public string ProfilePathID { get { return _ProfilePathID; } set => SetProperty(ref _ProfilePathID, value); }
        public string UserSettings { get { return _userSettings; } set => SetProperty(ref _userSettings, value); }
        public string UserLanguage { get { return _userLanguage; } set => SetProperty(ref _userLanguage, value); }
        [RegularExpression(@"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$")]
        public string EmailAddress { get { return _emailAddress; } set => SetProperty(ref _emailAddress, value); }
        public string Password { get { return _password; } set => SetProperty(ref _password, value); }
        public bool IsPasswordProtected { get { return _isPasswordProtected; } set => SetProperty(ref _isPasswordProtected, value); }
        public string FavouriteTheme { get { return _favouriteTheme; } set => SetProperty(ref _favouriteTheme, value); }
        public bool IsFavoriteUser { get { return _isFavoriteUser; } set => SetProperty(ref _isFavoriteUser, value); }
        public string StartingSetID { get { return _startingSetID; } set => SetProperty(ref _startingSetID, value); }
        public bool BreadCrumbsOpen { get { return _breadCrumbsOpen; } set => SetProperty(ref _breadCrumbsOpen, value); }

        /// <summary>
        /// Styles is a plain string auto-property, stored without SetProperty.
        /// </summary>
        public string Styles { get; set; }

        #endregion

        /// <summary>
        /// Each new User gets a fresh TableSource&lt;StructureSet&gt;, built with a null argument
        /// and assigned through the StructureSets setter.
        /// </summary>
        public User()
        {
            StructureSets = new TableSource<StructureSet>(null);
        }

        /// <summary>
        /// Structures is not initialised by the constructor, so it is null until something assigns
        /// it.
        /// </summary>
        public ICollection<Structure> Structures { get; set; }
    }
}
