/*
 * An empty class with only a parameterless constructor.
 */
namespace Matrix.Helpers
{
    public class ResourcesHelper
    {
        public ResourcesHelper()
        {
        }
    }
}
