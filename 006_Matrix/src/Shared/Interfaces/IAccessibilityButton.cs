/*
 * Accessibility button contract: a name, a key value, an item span count, and the
 * AccessibilityButtonAction it triggers.
 */
using Matrix.Shared.Enums;

namespace Matrix.Shared.Interfaces
{
    public interface IAccessibilityButton
    {
        string ButtonName { get; set; }

        string ButtonKeyValue { get; set; }

        int ItemsSpan { get; set; }

        AccessibilityButtonAction ActionValue { get; set; }
    }
}
