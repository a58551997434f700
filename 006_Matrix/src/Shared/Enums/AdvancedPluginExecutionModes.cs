/*
 * Four advanced plugin execution modes; Change is value 0.
 */
namespace Matrix.Shared.Enums
{
    public enum AdvancedPluginExecutionModes
    {
        Change,
        Activate,
        Block,
        Deactivate
    }
}
