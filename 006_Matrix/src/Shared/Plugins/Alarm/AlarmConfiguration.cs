/*
 * Holds the alarm plugin's settings, the chosen alarm kind and a path for a personalized alarm,
 * and reports each change to OnPropertyChanged with the previous value.
 */
namespace Matrix.Shared.Plugins.Alarm
{
    public class AlarmConfiguration : ConfigBase
    {
        public enum AlarmType { Ring, Beep, Clap, Bell, PersonalizedAlarm };

        private AlarmType _selectedAlarmType;
        public AlarmType SelectedAlarmType
        {
            get => _selectedAlarmType;

            set
            {
                var oldvalue = _selectedAlarmType;
                var edited = oldvalue != value;

                _selectedAlarmType = value;

                // The notification fires only on a real change, after the field already holds the
                // new value, so assigning the current value again is silent.
                if (edited)
                    OnPropertyChanged(oldvalue);
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null; != compares string contents, so assigning an
        /// equal path raises nothing.
        /// </summary>
        private string _personalizedAlarmPath = string.Empty;
        public string PersonalizedAlarmPath
        {
            get => _personalizedAlarmPath;

            set
            {
                var oldvalue = _personalizedAlarmPath;
                var edited = oldvalue != value;

                _personalizedAlarmPath = value;

                if (edited)
                    OnPropertyChanged(oldvalue);
            }
        }
    }
}
