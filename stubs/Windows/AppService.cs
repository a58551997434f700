// Stand-in for the UWP host API (Windows.ApplicationModel.AppService): carries ValueSet messages between the app and its full-trust console over loopback TCP (127.0.0.1, port MATRIX_APPSERVICE_PORT, default 50505).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus { Success, AppNotInstalled, AppUnavailable, AppServiceUnavailable, Unknown }
    /// <summary>
    /// Responses here only ever carry Success or Failure, and a close only Completed;
    /// ResourceLimitsExceeded, which UWP reports for oversized messages, never occurs.
    /// </summary>
    public enum AppServiceResponseStatus { Success, Failure, ResourceLimitsExceeded, Unknown }
    public enum AppServiceClosedStatus { Completed, Canceled, ResourceLimitsExceeded, Unknown }

    public sealed class AppServiceConnection : IDisposable
    {
        internal const byte OpenFrame = 0, RequestFrame = 1, ResponseFrame = 2;

        public string AppServiceName { get; set; }
        public string PackageFamilyName { get; set; }
        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;
        public event TypedEventHandler<AppServiceConnection, AppServiceClosedEventArgs> ServiceClosed;

        TcpClient _client;
        BinaryReader _reader;
        NetworkStream _stream;
        bool _disposed;
        volatile bool _closed;
        int _lastId;
        readonly ConcurrentDictionary<int, TaskCompletionSource<AppServiceResponse>> _pending = new ConcurrentDictionary<int, TaskCompletionSource<AppServiceResponse>>();

        /// <summary>The port both sides use: MATRIX_APPSERVICE_PORT, else 50505.</summary>
        public static int Port => int.TryParse(Environment.GetEnvironmentVariable("MATRIX_APPSERVICE_PORT"), out var port) ? port : 50505;

        public IAsyncOperation<AppServiceConnectionStatus> OpenAsync() => OpenTask().AsAsyncOperation();

        async Task<AppServiceConnectionStatus> OpenTask()
        {
            var client = new TcpClient();
            try { await client.ConnectAsync(IPAddress.Loopback, Port).ConfigureAwait(false); }
            catch (SocketException) { client.Close(); return AppServiceConnectionStatus.AppUnavailable; }
            Attach(client);
            // Unlike UWP, where the system resolves AppServiceName and PackageFamilyName to an
            // installed app, here whatever listens on the port takes this open frame, so a missing
            // or differently named service is never reported as AppNotInstalled or
            // AppServiceUnavailable, and OpenAsync gives Success as soon as the socket connects.
            Write(OpenFrame, 0, new ValueSet { { "name", AppServiceName }, { "family", PackageFamilyName }, { "caller", Package.Current.Id.FamilyName } });
            StartReading();
            return AppServiceConnectionStatus.Success;
        }

        public IAsyncOperation<AppServiceResponse> SendMessageAsync(ValueSet message)
        {
            var id = Interlocked.Increment(ref _lastId);
            var pending = new TaskCompletionSource<AppServiceResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pending[id] = pending;
            // A message sent once the connection has closed (its reading ended) fails, as one the connection could not write.
            if ((_closed || !Write(RequestFrame, id, message)) && _pending.TryRemove(id, out _))
                pending.TrySetResult(new AppServiceResponse(AppServiceResponseStatus.Failure, null));
            return pending.Task.AsAsyncOperation();
        }

        public void Dispose()
        {
            _disposed = true;
            _client?.Close();
        }

        /// <summary>
        /// Listens on the loopback port as the app's side of the broker: for every console that
        /// opens a connection, hands the host the activation the app's OnBackgroundActivated takes.
        /// </summary>
        public static TcpListener Listen(Action<BackgroundActivatedEventArgs> activated)
        {
            var listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var connection = new AppServiceConnection();
                        connection.Attach(listener.AcceptTcpClient());
                        if (connection._reader.ReadByte() != OpenFrame) { connection.Dispose(); continue; }
                        connection._reader.ReadInt32();
                        var open = ReadValueSet(connection._reader);
                        connection.AppServiceName = (string)open["name"];
                        connection.PackageFamilyName = (string)open["family"];
                        // CallerPackageFamilyName is taken from the connecting side's open frame,
                        // whereas UWP fills it in from the calling package's identity.
                        activated(new BackgroundActivatedEventArgs(new AppServiceTaskInstance(new AppServiceTriggerDetails(connection, (string)open["caller"]))));
                        connection.StartReading();
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        void Attach(TcpClient client)
        {
            _client = client;
            _stream = client.GetStream();
            _reader = new BinaryReader(_stream);
        }

        void StartReading() => new Thread(ReadLoop) { IsBackground = true }.Start();

        void ReadLoop()
        {
            try
            {
                while (true)
                {
                    var kind = _reader.ReadByte();
                    var id = _reader.ReadInt32();
                    var message = ReadValueSet(_reader);
                    if (kind == ResponseFrame && _pending.TryRemove(id, out var pending))
                        pending.TrySetResult(new AppServiceResponse(AppServiceResponseStatus.Success, message));
                    else if (kind == RequestFrame)
                        Task.Run(() => Dispatch(new AppServiceRequest(this, id, message)));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException) { }
            _closed = true;
            foreach (var id in _pending.Keys)
                if (_pending.TryRemove(id, out var pending))
                    pending.TrySetResult(new AppServiceResponse(AppServiceResponseStatus.Failure, null));
            if (!_disposed)
                ServiceClosed?.Invoke(this, new AppServiceClosedEventArgs(AppServiceClosedStatus.Completed));
        }

        /// <summary>As under UWP, a request whose handler returns without taking a deferral gets an empty response.</summary>
        void Dispatch(AppServiceRequest request)
        {
            var args = new AppServiceRequestReceivedEventArgs(request);
            try { RequestReceived?.Invoke(this, args); }
            catch (Exception e) { Debug.WriteLine(e); }
            if (!args.Deferred) request.Respond(new ValueSet());
        }

        /// <summary>
        /// The frame is built whole, then sent inside a finally block, so neither a value it cannot
        /// carry nor an abort of the sending thread leaves half a frame on the connection.
        /// </summary>
        internal bool Write(byte kind, int id, ValueSet message)
        {
            if (_stream == null || _disposed) return false;
            var frame = new MemoryStream();
            var writer = new BinaryWriter(frame);
            writer.Write(kind);
            writer.Write(id);
            writer.Write(message.Count);
            foreach (var pair in message)
            {
                // Only values with a primitive TypeCode, strings and DateTime cross the
                // connection, sent as invariant text; a Guid, TimeSpan, DateTimeOffset, array or
                // other object throws ArgumentException out of SendMessageAsync or
                // SendResponseAsync, though a UWP ValueSet carries them.
                var type = Convert.GetTypeCode(pair.Value);
                if (type == TypeCode.Object || type == TypeCode.DBNull)
                    throw new ArgumentException("A ValueSet cannot carry " + pair.Value.GetType() + " (key " + pair.Key + ")");
                writer.Write(pair.Key);
                writer.Write((byte)type);
                if (type != TypeCode.Empty)
                    writer.Write(string.Format(CultureInfo.InvariantCulture, type == TypeCode.DateTime ? "{0:o}" : type == TypeCode.Single || type == TypeCode.Double ? "{0:R}" : "{0}", Convert.ChangeType(pair.Value, type)));
            }
            try
            {
                lock (_stream)
                {
                    try { }
                    finally { _stream.Write(frame.GetBuffer(), 0, (int)frame.Length); }
                }
                return true;
            }
            catch (IOException) { return false; }
            catch (ObjectDisposedException) { return false; }
        }

        static ValueSet ReadValueSet(BinaryReader reader)
        {
            var message = new ValueSet();
            for (var count = reader.ReadInt32(); count > 0; count--)
            {
                var key = reader.ReadString();
                var type = (TypeCode)reader.ReadByte();
                message[key] = type == TypeCode.Empty ? null : Convert.ChangeType(reader.ReadString(), type, CultureInfo.InvariantCulture);
            }
            return message;
        }
    }

    public sealed class AppServiceRequest
    {
        readonly AppServiceConnection _connection;
        readonly int _id;
        int _responded;

        internal AppServiceRequest(AppServiceConnection connection, int id, ValueSet message)
        {
            _connection = connection;
            _id = id;
            Message = message;
        }

        public ValueSet Message { get; }

        public IAsyncOperation<AppServiceResponseStatus> SendResponseAsync(ValueSet message) =>
            Task.FromResult(Respond(message) ? AppServiceResponseStatus.Success : AppServiceResponseStatus.Failure).AsAsyncOperation();

        /// <summary>Only the first response of a request is sent.</summary>
        internal bool Respond(ValueSet message) =>
            Interlocked.Exchange(ref _responded, 1) == 0 && _connection.Write(AppServiceConnection.ResponseFrame, _id, message);
    }

    public sealed class AppServiceRequestReceivedEventArgs
    {
        internal AppServiceRequestReceivedEventArgs(AppServiceRequest request) { Request = request; }
        public AppServiceRequest Request { get; }
        internal bool Deferred { get; private set; }

        public AppServiceDeferral GetDeferral()
        {
            Deferred = true;
            return new AppServiceDeferral(Request);
        }
    }

    public sealed class AppServiceDeferral
    {
        readonly AppServiceRequest _request;
        internal AppServiceDeferral(AppServiceRequest request) { _request = request; }
        public void Complete() => _request.Respond(new ValueSet());
    }

    public sealed class AppServiceResponse
    {
        internal AppServiceResponse(AppServiceResponseStatus status, ValueSet message) { Status = status; Message = message; }
        public AppServiceResponseStatus Status { get; }
        public ValueSet Message { get; }
    }

    public sealed class AppServiceClosedEventArgs
    {
        internal AppServiceClosedEventArgs(AppServiceClosedStatus status) { Status = status; }
        public AppServiceClosedStatus Status { get; }
    }

    public sealed class AppServiceTriggerDetails
    {
        internal AppServiceTriggerDetails(AppServiceConnection connection, string callerPackageFamilyName)
        {
            AppServiceConnection = connection;
            CallerPackageFamilyName = callerPackageFamilyName;
        }

        public AppServiceConnection AppServiceConnection { get; }
        public string Name => AppServiceConnection.AppServiceName;
        /// <summary>The package identity the calling process has.</summary>
        public string CallerPackageFamilyName { get; }
    }
}

namespace Windows.ApplicationModel.Background
{
    public enum BackgroundTaskCancellationReason { Abort, Terminating }

    public delegate void BackgroundTaskCanceledEventHandler(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason);

    public interface IBackgroundTaskInstance
    {
        object TriggerDetails { get; }
        event BackgroundTaskCanceledEventHandler Canceled;
        BackgroundTaskDeferral GetDeferral();
    }

    public sealed class BackgroundTaskDeferral
    {
        /// <summary>
        /// Completing this deferral does nothing here, while under UWP it tells the system the
        /// background task has finished; the connection stays open either way.
        /// </summary>
        public void Complete() { }
    }

    /// <summary>The background task of one App Service connection: canceled when the console closes it.</summary>
    internal sealed class AppServiceTaskInstance : IBackgroundTaskInstance
    {
        public AppServiceTaskInstance(AppServiceTriggerDetails details)
        {
            TriggerDetails = details;
            details.AppServiceConnection.ServiceClosed += (sender, args) => Canceled?.Invoke(this, BackgroundTaskCancellationReason.Terminating);
        }

        public object TriggerDetails { get; }
        public event BackgroundTaskCanceledEventHandler Canceled;
        public BackgroundTaskDeferral GetDeferral() => new BackgroundTaskDeferral();
    }
}

namespace Windows.ApplicationModel.Activation
{
    public sealed class BackgroundActivatedEventArgs
    {
        public BackgroundActivatedEventArgs(IBackgroundTaskInstance taskInstance) { TaskInstance = taskInstance; }
        public IBackgroundTaskInstance TaskInstance { get; }
    }
}

namespace Windows.ApplicationModel
{
    /// <summary>Starts the app's full-trust companion: the command in MATRIX_FULLTRUST_PROCESS (an .exe runs under mono off Windows).</summary>
    public static class FullTrustProcessLauncher
    {
        public static IAsyncAction LaunchFullTrustProcessForCurrentAppAsync() => Task.Run(() =>
        {
            // The program comes from MATRIX_FULLTRUST_PROCESS instead of the package manifest's
            // full-trust declaration; if that variable is unset, nothing starts and the action
            // still completes without error.
            var exe = Environment.GetEnvironmentVariable("MATRIX_FULLTRUST_PROCESS");
            if (string.IsNullOrEmpty(exe)) return;
            if (Path.DirectorySeparatorChar == '/' && exe.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                Process.Start("mono", "\"" + exe + "\"");
            else
                Process.Start(exe);
        }).AsAsyncAction();
    }
}
