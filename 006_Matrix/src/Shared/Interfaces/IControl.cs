/*
 * Contracts for controls and their platform renderers. A control is disposable and focusable. A
 * renderer has an ID, initializes, exposes itself as a Xamarin.Forms view, and offers a disposal
 * path for when the player closes as well as a custom one. Browser and camera-preview renderers
 * extend the base renderer with navigation, search, and camera actions. An internal view-model
 * interface exposes a ContentManager.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

using Matrix.View.Controls;

namespace Matrix.Shared.Interfaces
{
    public interface IControl : IDisposable
    {
        void Focus();
    }

    public interface IControlPlatformRenderer
    {
        string RendererId { get; set; }

        void Init();

        Xamarin.Forms.View ToView();

        void DisposeOnPlayerClosed();

        void CustomDispose();
    }

    public interface IControlBrowserPlatformRenderer : IControlPlatformRenderer
    {
        void NavigateTo(string uri);

        void StartSearch(SearchType searchType, string searchText);

        void WebFocus();
    }

    public interface IControlCameraPreviewPlatformRenderer : IControlPlatformRenderer
    {
        // Some methods access to camera preview actions
        Task ReverseCamera();

        Task TurnOnOffCameraAsync();

        Task TakePictureAsync();
    }

    internal interface IControlPlayerViewModel
    {
        ContentManager ContentManager { get; set; }
    }
}
