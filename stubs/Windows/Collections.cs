// Stand-in for the UWP host API (Windows.Foundation.Collections): ValueSet, the message of an App Service connection.
using System.Collections.Generic;

namespace Windows.Foundation.Collections
{
    public sealed class ValueSet : Dictionary<string, object>
    {
    }
}
