/*
 * Declares window control: checking and switching full screen, maximizing with a window state that
 * defaults to "normal", sizing a view from a Grid, coloring the title bar and closing the app.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Matrix.Shared.Interfaces;


public interface IPageManager{    
    Task <bool> CheckFullScreenMode();
    Task SetMaximizedView(bool force= false, string windowState = "normal");
    Task SetFullScreenView();
    Task <Size> SetComputerControlView(Matrix.Shared.Models.Grid grid);
    Task<bool> CloseCurrentApp(bool force);
    void CustomizeTitleBar(object color);
    void SetFullScreenModeTo(bool mode);
    void ExitFullScreenMode();
}
