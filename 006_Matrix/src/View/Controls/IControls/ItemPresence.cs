/*
 * Reports whether an item was found and at which index; Index starts at -1, so a parameterless
 * instance reads as absent with no position.
 */
using System;

namespace Matrix.View.Controls.IControls
{
    /// <Summary>  
    /// ItemPresence
    /// </Summary>
    public class ItemPresence
    {
        #region Properties
        public bool IsPresent { get; set; }
        public int Index { get; set; } = -1;
        #endregion


        #region (De)Constructor

        public ItemPresence()
        {
        }

        public ItemPresence(bool isPresent, int index)
        {
            IsPresent = isPresent;
            Index = index;
        }
        #endregion
    }
}
