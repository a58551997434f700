/*
 * Carries three related names in public, mutable fields: an original DB set name, a new DB set
 * name and a new structure name, with no validation.
 */
namespace Matrix.Shared.Interfaces
{
    public class StructureSetDBData
    {
        public string OriginalDBSetName;
        public string NewDBSetName;
        public string NewStructureName;

        public StructureSetDBData(string originalDBSetName, string newDBSetName, string newStructureName)
        {
            OriginalDBSetName = originalDBSetName;
            NewDBSetName = newDBSetName;
            NewStructureName = newStructureName;
        }
    }
}
