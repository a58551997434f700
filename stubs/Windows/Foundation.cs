// Stand-in for the UWP host API (Windows.Foundation): the async pattern over Task, so `await` and AsTask work.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public interface IAsyncAction
    {
        TaskAwaiter GetAwaiter();
    }

    public interface IAsyncOperation<TResult>
    {
        TaskAwaiter<TResult> GetAwaiter();
    }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    internal sealed class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>, IAsyncAction
    {
        public readonly Task<TResult> Task;
        public TaskAsyncOperation(Task<TResult> task) { Task = task; }
        public TaskAwaiter<TResult> GetAwaiter() => Task.GetAwaiter();
        TaskAwaiter IAsyncAction.GetAwaiter() => ((Task)Task).GetAwaiter();
    }
}

namespace System
{
    using global::Windows.Foundation;

    public static class WindowsRuntimeSystemExtensions
    {
        /// <summary>
        /// AsTask here accepts only objects made by AsAsyncOperation or AsAsyncAction, and any
        /// other throws InvalidCastException; the interfaces offer just GetAwaiter, without WinRT's
        /// Status, Cancel or Completed.
        /// </summary>
        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> operation) => ((TaskAsyncOperation<TResult>)operation).Task;
        public static Task AsTask(this IAsyncAction action) => ((TaskAsyncOperation<bool>)action).Task;
        public static IAsyncOperation<TResult> AsAsyncOperation<TResult>(this Task<TResult> task) => new TaskAsyncOperation<TResult>(task);
        public static IAsyncAction AsAsyncAction(this Task task) => new TaskAsyncOperation<bool>(task.ContinueWith(t => { t.GetAwaiter().GetResult(); return true; }));
    }
}
