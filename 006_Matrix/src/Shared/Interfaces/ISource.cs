/*
 * Declares a text value paired with accessory data of any type.
 */
namespace Matrix.Shared.Interfaces;

public interface ISource
{
    string Text { get; set; }
    object AccessoryData { get; set; }
}
