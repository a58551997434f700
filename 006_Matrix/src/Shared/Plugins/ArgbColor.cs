/*
 * Holds a colour as four independent double channels, alpha plus red, green and blue, for data
 * binding. Each setter stores the value and raises PropertyChanged only when it differs from the
 * stored one. No channel range is enforced.
 */
using System.ComponentModel;

namespace Matrix.Shared.Plugins
{
    public class ArgbColor : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        double _a;
        public double A
        {
            get { return _a; }
            set
            {
                // Exact double comparison: assigning the same number raises no event. Assigning
                // NaN always raises one, because NaN never equals itself.
                if (_a != value)
                {
                    _a = value;
                    NotifyPropertyChanged();
                }
            }
        }
        double _r;
        public double R
        {
            get { return _r; }
            set
            {
                if (_r != value)
                {
                    _r = value;
                    NotifyPropertyChanged();
                }
            }
        }
        double _g;
        public double G
        {
            get { return _g; }
            set
            {
                if (_g != value)
                {
                    _g = value;
                    NotifyPropertyChanged();
                }
            }
        }
        double _b;
        public double B
        {
            get { return _b; }
            set
            {
                if (_b != value)
                {
                    _b = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setter of A reports "A"
        /// without a string literal. With no subscribers, the null-conditional call does nothing.
        /// </summary>
        void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
