/*
 * Stores a scan mode and a waiting time for the "Scans" table. Each setter always stores the new
 * value but calls EntityBase's OnPropertyChanged, with the previous value and the property name,
 * only when the value differs. The default mode is Manual.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Matrix.Shared.Models
{
    [Table("Scans")]
    public class Scans : EntityBase
    {
        private ScanMode _SelectedScanMode = ScanMode.Manual;
        public ScanMode SelectedScanMode
        {
            get => _SelectedScanMode;
            set
            {
                bool changed = _SelectedScanMode != value;
                ScanMode oldValue = _SelectedScanMode;
                _SelectedScanMode = value;
                if (changed)
                    OnPropertyChanged(oldValue, nameof(SelectedScanMode));
            }
        }
        private double _WaitingTime;
        public double WaitingTime
        {
            get => _WaitingTime;
            set
            {
                // Uses the double != operator, so assigning NaN always counts as a change, because
                // NaN never equals itself.
                bool changed = _WaitingTime != value;
                double oldValue = _WaitingTime;
                _WaitingTime = value;
                if (changed)
                    OnPropertyChanged(oldValue, nameof(WaitingTime));
            }
        }

        public enum ScanMode
        {
            None,
            Manual,
            Automatic,
            AutomaticForRow,
            AutomaticForColumn,
            Binocular
        }

    }
}
