/*
 * Declares a lookup that returns a string for a string key.
 */
namespace Matrix.Shared.Interfaces;

public interface IResourceContainer
{
    string GetString(string key);
}
