using Matrix.Shared.Models;
using System;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services;

/// <summary>
/// Service responsible for importing entities from their respective serialized files.
/// This interface defines methods for deserializing user, structure set, structure, grid, grid row, 
/// cell container, cell, and settings entities. The implementations of this interface will handle 
/// reading files in JSON and MTX formats and persisting them into the appropriate databases.
/// </summary>
internal interface IEntityImportService
{
    /// <summary>
    /// Deserializes and persists the user entity by reading its corresponding JSON file.
    /// </summary>
    Task<User> ImportUserFromFile();

    /// <summary>
    /// Imports a user from a byte array.
    /// </summary>
    /// <param name="byteArray">The byte array containing the user data.</param>
    /// <param name="newFilePath">The new file path where the user data will be saved.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task<User> ImportUserFromByteArray(byte[] byteArray, string newFilePath);

    /// <summary>
    /// Deserializes and persists a structure set entity by reading its corresponding JSON file.
    /// </summary>
    /// <param name="userIDToAssing">The user id where the new StructureSet will be assigned.</param>
    Task ImportStructureSetFromFile(string userIDToAssing);

    /// <summary>
    /// Deserializes and persists multiple structure sets from the provided container.
    /// </summary>
    /// <param name="deserializedModels">Container holding deserialized model data.</param>
    /// <param name="progress">Progress reporter.</param>
    /// <param name="isPersist">Whether to persist the imported structure sets.</param>
    Task ImportStructureSetsAsync(InMemoryEntitiesContainer deserializedModels, IProgress<(float percentage, string status)> progress, bool isPersist = true);

    /// <summary>
    /// Deserializes and persists structures from the provided container.
    /// </summary>
    /// <param name="deserializedModels">Container holding deserialized model data.</param>
    /// <param name="progress">Progress reporter.</param>
    /// <param name="isPersist">Whether to persist the imported structures.</param>
    Task ImportStructuresAsync(InMemoryEntitiesContainer deserializedModels, IProgress<(float percentage, string status)> progress, bool isPersist = true);

    /// <summary>
    /// Deserializes and persists grids and their associated rows from the provided container. It allows the option to specifically modify the ids of all entities to the ones in the <paramref name="importToDifferentStructure"/> entity to enable importing into a different structure.
    /// </summary>
    /// <param name="deserializedModels">Container holding deserialized model data.</param>
    /// <param name="progress">Progress reporter.</param>
    /// <param name="isPersist">Whether to persist the imported grids.</param>
    /// <param name="importToDifferentStructure">Target grid for structural changes.</param>
    Task ImportGridsAsync(InMemoryEntitiesContainer deserializedModels, IProgress<(float percentage, string status)> progress, bool isPersist = true, bool importToDifferentStructure = false);

    /// <summary>
    /// Deserializes and persists cell containers from the provided container. It allows the option to specifically modify the ids of all entities to the ones in the <paramref name="importToDifferentStructure"/> entity to enable importing into a different structure.
    /// </summary>
    /// <param name="deserializedModels">Container holding deserialized model data.</param>
    /// <param name="progress">Progress reporter.</param>
    /// <param name="isPersist">Whether to persist the imported cell containers.</param>
    /// <param name="importToDifferentStructure">Target grid for structural changes.</param>
    Task ImportCellContainersAsync(InMemoryEntitiesContainer deserializedModels, IProgress<(float percentage, string status)> progress, bool isPersist = true, bool importToDifferentStructure = false);

    /// <summary>
    /// Deserializes and persists cells from the provided container. It allows the option to specifically modify the ids of all entities to the ones in the <paramref name="importToDifferentStructure"/> entity to enable importing into a different structure.
    /// </summary>
    /// <param name="deserializedModels">Container holding deserialized model data.</param>
    /// <param name="progress">Progress reporter.</param>
    /// <param name="isPersist">Whether to persist the imported cells.</param>
    /// <param name="importToDifferentStructure">Target grid for structural changes.</param>
    Task ImportCellsAsync(InMemoryEntitiesContainer deserializedModels, IProgress<(float percentage, string status)> progress, bool isPersist = true, bool importToDifferentStructure = false);
}
