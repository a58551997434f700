/*
 * Offers string and Process helpers: a UTF-8 round-trip, quoting of paths on Windows, and an
 * awaitable wait for process exit with optional cancellation.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PiperSharp;

public static class Extensions
{
    public static string ToUtf8(this string text)
    {
        return Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(text));
    }

    public static string AddPathQuotesIfRequired(this string text)
    {
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            return text;

        StringBuilder builder = new StringBuilder();
        // Each quote is added only if missing, so C:\a b becomes "C:\a b" and an already quoted
        // path is unchanged.
        if (!text.StartsWith("\"")) builder.Append('"');
        builder.Append(text);
        if (!text.EndsWith("\"")) builder.Append('"');

        return builder.ToString();
    }

    public static Task WaitForExitAsync(this Process process, CancellationToken cancellationToken = default)
    {
        if (process.HasExited)
        {
            return Task.CompletedTask;
        }

        var tcs = new TaskCompletionSource<object>();
        process.EnableRaisingEvents = true;
        process.Exited += (sender, args) => tcs.TrySetResult(null);
        // A default token cannot cancel, so no registration is made for it.
        if(cancellationToken != default)
            cancellationToken.Register(() => tcs.TrySetCanceled());

        // Checked again because the process may exit before the Exited handler is attached, and
        // then the event would not complete the task.
        return process.HasExited ? Task.CompletedTask : tcs.Task;
    }
}
