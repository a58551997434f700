/*
 * Four plugin execution modes; None is value 0 and is therefore the default.
 */
namespace Matrix.Shared.Models
{
    public enum PluginExecutionType
    {
        None,
        ExeOnly,
        Init,
        Update
    }
}
