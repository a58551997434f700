/*
 * Looks up localized strings in a ResourceManager for the culture that ILocalize reports when the
 * container is constructed.
 */
using Matrix.Shared.Interfaces;
using System.Globalization;
using System.Resources;

namespace Matrix.Shared.Localization
{
    public class ResourceContainer : IResourceContainer
    {
        public static string ResourceId = "Mobile.Resources";

        private CultureInfo _cultureInfo;
        private ResourceManager _resourceManager;

        public ResourceContainer(ResourceManager manager, ILocalize localize)
        {
            // The culture is read only once, so a later culture change does not affect this
            // instance.
            _cultureInfo = localize.GetCurrentCultureInfo();
            _resourceManager = manager;
        }

        public string GetString(string key)
        {
            // ResourceManager.GetString returns null when no resource is found for the key.
            return _resourceManager.GetString(key, _cultureInfo);
        }
    }
}
