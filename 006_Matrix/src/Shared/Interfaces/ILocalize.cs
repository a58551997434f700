/*
 * Declares one call that returns the current CultureInfo.
 */
using System.Globalization;

namespace Matrix.Shared.Interfaces
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
