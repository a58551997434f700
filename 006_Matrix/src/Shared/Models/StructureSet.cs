/*
 * Maps a structure set row that links a User to a Path, a Key and a DBName. It also carries flags
 * for a starting structure and for open bread crumbs, plus a link to a child Structure.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Matrix.Shared.Models
{
    [Table("StructureSets")]
    public class StructureSet : EntityBase
    {
        #region Private properties...

        private string _userID;
        private User _user;
        private string _path;
        private string _userCreator;
        private bool _isStartingStructure = false;
        private string _Key;
        private string _dbName;
        private bool _BreadCrumbsOpen;

        #endregion

        #region Getters Setters...

        /// <summary>
        /// The ForeignKey attribute names the User navigation property, so User_ID is the key
        /// column for User. The creator and child-structure members below have no such attribute.
        /// </summary>
        [ForeignKey(nameof(User))]
        public string User_ID { get { return _userID; } set { SetProperty(ref _userID, value); } }
        public User User { get { return _user; } set => SetProperty(ref _user, value); }
        public string Path { get { return _path; } set => SetProperty(ref _path, value); }
        public string UserCreator { get { return _userCreator; } set => SetProperty(ref _userCreator, value); }
        public bool IsStartingStructure { get { return _isStartingStructure; } set => SetProperty(ref _isStartingStructure, value); }
        public string Key { get { return _Key; } set => SetProperty(ref _Key, value); }
        public string DBName { get { return _dbName; } set => SetProperty(ref _dbName, value); }
        public bool BreadCrumbsOpen { get { return _BreadCrumbsOpen; } set => SetProperty(ref _BreadCrumbsOpen, value); }
        /// <summary>
        /// ChildStructureId, CreatedByUser and ChildStructure are plain auto-properties and do not
        /// go through SetProperty like the members above.
        /// </summary>
        public string ChildStructureId { get; set; }

        public User CreatedByUser { get; set; }
        public Structure ChildStructure { get; set; }

        #endregion
    }
}
