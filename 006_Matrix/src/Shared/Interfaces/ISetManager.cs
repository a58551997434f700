/*
 * Declares unzipping structure set data from a file path, zipping a named set and structure, and
 * extracting a zip archive to a directory.
 */
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces;

public interface ISetManager
{
    Task<StructureSetDBData> StructureSetUnzipFromMtx(string filenamePath);
    Task<bool> StructureSetZipInMtx(string setName, string structureName, bool saveInLocalState);
    void ZipExtractToDirectory(string sourcepath, string outpath);
}
