using Matrix.Shared.Models;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services;

/// <summary>
/// Service responsible for exporting entities to .mtx files.
/// </summary>
internal interface IEntityExportService
{
    /// <summary>
    /// Each export writes a .mtx file.
    /// </summary>
    Task ExportUser(User user);

    Task ExportStructureSet(StructureSet structureSet);

    /// <summary>
    /// Exports every structure set owned by the user.
    /// </summary>
    Task ExportAllStructureSets(User user);
}
