/*
 * Holds scan settings: a selected ScanMode and a WaitingTime, each stored through the base
 * SetProperty. The nested ScanMode enum has no explicit values, so None is first and is the
 * default.
 */
namespace Matrix.Shared.Models
{
    public class Scan : EntityBase
    {
		#region Private fields

        private ScanMode _SelectedScanMode;
        private double _WaitingTime;

        #endregion

        #region Getters Setters
        public ScanMode SelectedScanMode { get { return _SelectedScanMode; } set => SetProperty(ref _SelectedScanMode, value); }

        public double WaitingTime { get { return _WaitingTime; } set => SetProperty(ref _WaitingTime, value); }
        #endregion

        public Scan()
        {
        }

        #region Enums
        public enum ScanMode
        {
            None,
            Manual,
            Automatic,
            AutomaticForRow,
            AutomaticForColumn,
            Binocular,
        }

        #endregion
    }
}
