/*
 * Three license kinds; Full is value 0 and is therefore the default.
 */
namespace Matrix.Shared.Models
{
    public enum LicenseType
    {
        Full, Player, Editor
    }
}
