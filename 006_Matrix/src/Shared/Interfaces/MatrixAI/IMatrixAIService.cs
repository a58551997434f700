/*
 * Declares an AI text service that sets a model level, passes query output to an Action<string>
 * callback, downloads and checks models, and starts and stops.
 */
using System.Threading.Tasks;
using System;
using Matrix.Shared.Enums;

namespace Matrix.Shared.Interfaces.MatrixAI;

public interface IMatrixAIService
{
    Task SetAIModelLevel(AIModelLevel level);
    Task QueryAndPrintTextFieldAsync(string id, string initialInstruction, string query, Action<string> updateAction);
    Task RunSingleRequestAsync(string instructions, string query, Action<string> updateAction);
    Task<bool> DownloadDefaultModelAsync();
    Task<bool> IsModelDownloadedAsync(string model);
    Task Stop();
    Task Start();
    /// <summary>
    /// Dispose returns a Task, and the interface does not derive from IDisposable, so a using
    /// statement will not call it.
    /// </summary>
    Task Dispose();
}
