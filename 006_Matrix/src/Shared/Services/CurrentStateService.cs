/*
 * Holds the app's current selections in one place: the user and their deserialized settings; the
 * current structure set, structure, grid, cell container, cell, content, execution plugin and
 * configuration; and two remembered page tab indexes. The user and object setters store a value
 * only when it differs from the current one. Only user and settings changes raise events.
 * Switching user first clears the settings, then rebuilds them from the user's serialized string,
 * resets the tab indexes when the user ID changes, and finally raises UserChanged, so
 * UserSettingsChanged fires before UserChanged.
 */
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Matrix.Shared.Services
{
    public class CurrentStateService : ICurrentStateService
    {
        public event EventHandler<PropertyValueChangedEventArgs<User>> UserChanged;

        public event EventHandler<PropertyValueChangedEventArgs<UserSettings>> UserSettingsChanged;

        public User CurrentUser { get; private set; }

        public UserSettings CurrentUserSettings { get; private set; }

        public StructureSet CurrentStructureSet { get; private set; }

        public Structure CurrentStructure { get; private set; }

        public Grid CurrentGrid { get; private set; }

        public CellContainer CurrentCellContainer { get; private set; }

        public Cell CurrentCell { get; private set; }

        public ExecutionPlugin CurrentExecutionPlugin { get; private set; }

        public Configuration CurrentConfiguration { get; private set; }

        public Content CurrentContent { get; private set; }

        public int CurrentUserSettingsPageTabIndex { get; private set; }

        public int CurrentPluginManagementPageTabIndex { get; private set; }

        public async Task SetCurrentUser(User user)
        {
            var oldUser = CurrentUser;

            // Compared with ==, so assigning the same user again does nothing: no settings reload
            // and no events.
            if (CurrentUser == user)
                return;

            CurrentUser = user;
            // Cleared so that SetCurrentUserSettings takes its deserialize branch instead of the
            // branch that writes the string back to CurrentUser.
            CurrentUserSettings = null;

            // A null user maps to an empty string, which yields a fresh default UserSettings.
            SetCurrentUserSettings(user?.UserSettings ?? "");
            SetPageTabIndexes(oldUser, user);

            UserChanged?.Invoke(this, new PropertyValueChangedEventArgs<User>(oldUser, user));
        }

        public void SetCurrentUserSettings(string serializedUserSettings)
        {
            // Empty or whitespace input gives default settings, e.g. the empty string passed from
            // SetCurrentUser for a null user.
            if (string.IsNullOrWhiteSpace(serializedUserSettings))
            {
                CurrentUserSettings = new UserSettings();
            }
            else
            {
                try
                {
                    if (CurrentUserSettings == null)
                    {
                        // A JSON literal null deserializes to null, so the ?? keeps
                        // CurrentUserSettings non-null.
                        CurrentUserSettings = JsonConvert.DeserializeObject<UserSettings>(serializedUserSettings) ?? new UserSettings();
                    }
                    else
                    {
                        // When settings are already loaded, the string is stored on the current
                        // user and the loaded settings object is left unchanged.
                        CurrentUser.UserSettings = serializedUserSettings;
                    }
                }
                catch (JsonException)
                {
                    // Malformed JSON falls back to default settings instead of letting the
                    // exception escape.
                    CurrentUserSettings = new UserSettings();
                }
            }

            // Both event arguments carry the same current settings object.
            UserSettingsChanged?.Invoke(this, new PropertyValueChangedEventArgs<UserSettings>(CurrentUserSettings, CurrentUserSettings));
        }

        public async Task SetCurrentStructureSet(StructureSet structureSet)
        {
            if (CurrentStructureSet == structureSet)
                return;

            CurrentStructureSet = structureSet;
        }

        public async Task SetCurrentStructure(Structure structure)
        {
            if (CurrentStructure == structure)
                return;

            CurrentStructure = structure;
        }

        public async Task SetCurrentStructureSetAndStructure(StructureSet structureSet, Structure structure)
        {
            await SetCurrentStructureSet(structureSet);
            await SetCurrentStructure(structure);
        }

        public async Task SetCurrentGrid(Grid grid)
        {
            if (CurrentGrid == grid)
                return;

            CurrentGrid = grid;
        }

        public async Task SetCurrentCellContainer(CellContainer cellContainer)
        {
            if (CurrentCellContainer == cellContainer)
                return;

            CurrentCellContainer = cellContainer;
        }

        public async Task SetCurrentCell(Cell cell)
        {
            if (CurrentCell == cell)
                return;

            CurrentCell = cell;
        }

        public async Task SetCurrentContent(Content content)
        {
            if (CurrentContent == content)
                return;

            CurrentContent = content;
        }

        public async Task SetCurrentExecutionPlugin(ExecutionPlugin executionPlugin)
        {
            if (CurrentExecutionPlugin == executionPlugin)
                return;

            CurrentExecutionPlugin = executionPlugin;
        }

        public async Task SetCurrentConfiguration(Configuration configuration)
        {
            if (CurrentConfiguration == configuration)
                return;

            CurrentConfiguration = configuration;
        }

        public void SetCurrentUserSettingsPageTabIndex(int tabIndex)
        {
            CurrentUserSettingsPageTabIndex = tabIndex;
        }

        public void SetCurrentPluginManagementPageTabIndex(int tabIndex)
        {
            CurrentPluginManagementPageTabIndex = tabIndex;
        }

        private void SetPageTabIndexes(User oldUser, User newUser)
        {
            // Null-safe ID comparison: the same ID, or both users null, keeps the tabs. Switching
            // from ID 3 to ID 5, or from null to a user, resets both tabs to 0.
            if (oldUser?.ID == newUser?.ID)
                return;

            SetCurrentUserSettingsPageTabIndex(0);
            SetCurrentPluginManagementPageTabIndex(0);
        }
    }
}
