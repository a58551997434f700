/*
 * Eleven plugin execution states; Disabled is the default value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum PluginExecutionState
    {
        Disabled,
        OneTime,
        Blocked,
        Running,
        Normal,
        Idle,
        Dormant,
        Deactivated,
        Activated,
        Working,
        Executed
    }
}
