// Stand-in for the UWP host API (Windows.UI.Input.Preview.Injection): the app holds the input-injection capability, so TryCreate
// gives an injector; injected keys reach this app's window (the only one here), pen and mouse input reach no screen.
using System.Collections.Generic;

namespace Windows.UI.Input.Preview.Injection
{
    public enum InjectedInputPointerOptions : uint { None = 0, New = 1, InRange = 2 }
    public enum InjectedInputMouseOptions : uint { None = 0, Move = 1, MoveNoCoalesce = 0x2000 }
    public enum InjectedInputVisualizationMode { None, Default, Indirect }

    public partial class InputInjector
    {
        InputInjector() { }

        public static InputInjector TryCreate() => new InputInjector();

        public void InitializePenInjection(InjectedInputVisualizationMode visualMode) { }
        public void InjectPenInput(InjectedInputPenInfo input) { }
        public void UninitializePenInjection() { }
        public void InjectMouseInput(IEnumerable<InjectedInputMouseInfo> input) { }
    }

    public struct InjectedInputPoint
    {
        public int PositionX;
        public int PositionY;
    }

    public struct InjectedInputPointerInfo
    {
        public uint PointerId;
        public InjectedInputPointerOptions PointerOptions;
        public InjectedInputPoint PixelLocation;
    }

    public class InjectedInputPenInfo
    {
        public InjectedInputPointerInfo PointerInfo { get; set; }
    }

    public class InjectedInputMouseInfo
    {
        public InjectedInputMouseOptions MouseOptions { get; set; }
        public int DeltaX { get; set; }
        public int DeltaY { get; set; }
    }
}
