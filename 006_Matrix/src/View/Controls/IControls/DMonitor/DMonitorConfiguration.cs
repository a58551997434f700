/*
 * Holds the DMonitor control's settings. It has a Target string that notifies on change with its
 * previous value, and IsBlocked, which this constructor sets to true.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Utility.IControls;

namespace Matrix.View.Controls.IControls.DMonitor
{
    public class DMonitorConfiguration : BlockableIControlConfiguration
    {
        string _Target;

        public string Target
        {
            get { return _Target; }
            set
            {
                // The comparison is taken before assignment, so OnPropertyChanged runs only on a
                // real change and receives the old value.
                var hasChanged = _Target != value;
                var oldVal = _Target;
                _Target = value;
                if (hasChanged)
                    OnPropertyChanged(oldVal);
            }
        }


        public DMonitorConfiguration()
        {
            IsBlocked = true;
        }
    }
}
