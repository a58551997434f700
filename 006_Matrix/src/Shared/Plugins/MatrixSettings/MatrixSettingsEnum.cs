namespace Matrix.Shared.Plugins.MatrixSettings
{
    /// <summary>
    /// The actions of the Matrix settings plugin, by action value.
    /// </summary>
    public enum MatrixSettingsEnum
    {
        MatrixSettings_IncreaseAutoclickSpeed,
        MatrixSettings_DecreaseAutoclickSpeed,
        MatrixSettings_SetAutoclickSpeed,
        MatrixSettings_SelectionPause,
        MatrixSettings_Timer,
        MatrixSettings_ShowToolbar,
        MatrixSettings_EditCellFoldersState
    }
}
