/*
 * Declares a control with a binding context, asynchronous initialization and disposal.
 */
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces;

public interface IPlayerIControl
{
    object BindingContext { get; set; }
    Task InitAsync();
    void Dispose();
}
