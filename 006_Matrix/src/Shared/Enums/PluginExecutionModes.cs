namespace Matrix.Shared.Enums
{
    /// <summary>
    /// How a plugin action changes its on or off state.
    /// </summary>
    public enum PluginExecutionModes
    {
        Deactivate, //Deactivate
        Activate, //Activate
        Reverse //from On to off, or from Off to On
    }
}
