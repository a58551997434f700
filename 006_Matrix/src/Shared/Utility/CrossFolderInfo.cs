/*
 * Holds a folder's name and path as public mutable fields, which the constructor sets without
 * checks.
 */
namespace Matrix.Shared.Utility
{
    public class CrossFolderInfo
    {

        public string Name;
        public string Path;
        public CrossFolderInfo(string name, string path)
        {
            Name = name;
            Path = path;
        }
    }
}
