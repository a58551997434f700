/*
 * Test configuration with a single Target string; its setter ignores equal values and otherwise
 * passes the previous value to OnPropertyChanged from ConfigBase.
 */
using Matrix.Shared.Models;

namespace Matrix.Shared.Plugins.PluginTest
{
    public class MyModel : ConfigBase
    {
        private string _Target;
        public string Target
        {
            get { return _Target; }
            set
            { 
                if(_Target != value)
                { 
                    string oldValue = _Target;
                    _Target = value;
                    OnPropertyChanged(oldValue);
                }
            }
        }
    }
}
