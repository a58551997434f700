/*
 * Declares a settable reference to a platform renderer instance.
 */
namespace Matrix.Shared.Interfaces
{
    public interface IRenderedControl
    {
        IControlPlatformRenderer LastPlatformRendererInstance { get; set; }
    }
}
