/*
 * Declares the shared current selection of the app as read-only properties: user, user settings,
 * structure set, structure, grid, cell container, cell, content, execution plugin and
 * configuration, plus two tab indexes. Each item has its own setter method. Most setters are
 * asynchronous; user settings arrive as a serialized string, and the tab indexes are set
 * synchronously. Only changes to the user and the user settings are announced by events, which
 * carry PropertyValueChangedEventArgs.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using System;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services;

/// <summary>
/// Exposes the current application state through an interface to ease the MVVM pattern.
/// </summary>
public interface ICurrentStateService
{
    event EventHandler<PropertyValueChangedEventArgs<User>> UserChanged;

    event EventHandler<PropertyValueChangedEventArgs<UserSettings>> UserSettingsChanged;

    User CurrentUser { get; }

    public UserSettings CurrentUserSettings { get; }

    StructureSet CurrentStructureSet { get; }

    Structure CurrentStructure { get; }

    Grid CurrentGrid { get; }

    CellContainer CurrentCellContainer { get; }

    Cell CurrentCell { get; }

    Content CurrentContent { get; }

    ExecutionPlugin CurrentExecutionPlugin { get; }

    Configuration CurrentConfiguration { get; }

    public int CurrentUserSettingsPageTabIndex { get; }

    public int CurrentPluginManagementPageTabIndex { get; }

    Task SetCurrentUser(User user);

    void SetCurrentUserSettings(string serializedUserSettings);

    Task SetCurrentStructureSet(StructureSet structure);

    Task SetCurrentStructure(Structure structure);

    /// <summary>
    /// Takes both values in one awaited call, as an alternative to calling SetCurrentStructureSet
    /// and then SetCurrentStructure.
    /// </summary>
    Task SetCurrentStructureSetAndStructure(StructureSet structureSet, Structure structure);

    Task SetCurrentGrid(Grid grid);

    Task SetCurrentCellContainer(CellContainer cellContainer);

    Task SetCurrentCell(Cell cell);

    Task SetCurrentContent(Content content);

    Task SetCurrentExecutionPlugin(ExecutionPlugin executionPlugin);

    Task SetCurrentConfiguration(Configuration configuration);

    void SetCurrentUserSettingsPageTabIndex(int tabIndex);

    void SetCurrentPluginManagementPageTabIndex(int tabIndex);
}
