using Matrix.Shared.Enums;
using System;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services;

/// <summary>
/// Moves user data forward to the target version's format.
/// </summary>
public interface IDatabaseMigrationService
{
    /// <summary>
    /// Migrates user data from one version to another by reading from the new storage location and writing to it.
    /// </summary>
    /// <param name="targetVersion">The target version to migrate to.</param>
    /// <param name="progress">Optional progress reporting.</param>
    /// <returns>A <see cref="Task{TResult}"/> that contains the migrated data.</returns>
    Task<UpdateStatus> MigrateData(Version targetVersion, IProgress<(float progress, string current, string total)> progress = null);
}
