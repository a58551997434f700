// Stand-in for the UWP host API (Windows.Storage.Streams): random-access streams and buffers over System.IO memory streams.
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public enum ByteOrder { LittleEndian, BigEndian }
    public enum InputStreamOptions : uint { None = 0, Partial = 1, ReadAhead = 2 }

    public interface IBuffer
    {
        uint Capacity { get; }
        uint Length { get; set; }
    }

    /// <summary>A window on a byte array.</summary>
    public sealed class Buffer : IBuffer
    {
        internal Buffer(byte[] data, int offset, int capacity, int length) { Data = data; Offset = offset; Capacity = (uint)capacity; Length = (uint)length; }
        internal byte[] Data { get; }
        internal int Offset { get; }
        public uint Capacity { get; }
        public uint Length { get; set; }
    }

    public interface IInputStream : IDisposable
    {
        IAsyncOperation<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options);
    }

    public interface IRandomAccessStream : IInputStream
    {
        ulong Size { get; set; }
        ulong Position { get; }
        void Seek(ulong position);
        IInputStream GetInputStreamAt(ulong position);
        IAsyncOperation<uint> WriteAsync(IBuffer buffer);
        Stream AsStream();
    }

    public interface IRandomAccessStreamWithContentType : IRandomAccessStream
    {
        string ContentType { get; }
    }

    /// <summary>A random-access stream over a System.IO stream; the head's in-memory stream is one over a MemoryStream.</summary>
    public class RandomAccessStream : IRandomAccessStreamWithContentType
    {
        internal readonly Stream stream;

        public RandomAccessStream(Stream stream, string contentType = "") { this.stream = stream; ContentType = contentType; }

        public string ContentType { get; }
        public ulong Size { get => (ulong)stream.Length; set => stream.SetLength((long)value); }
        public ulong Position => (ulong)stream.Position;
        public void Seek(ulong position) => stream.Position = (long)position;
        public Stream AsStream() => stream;

        /// <summary>
        /// On the platform, the returned input stream reads the same underlying data. Here it reads
        /// a copy taken at the call, so bytes written to this stream afterwards are not seen
        /// through it.
        /// </summary>
        public IInputStream GetInputStreamAt(ulong position)
        {
            var copy = new MemoryStream();
            var at = stream.Position;
            stream.Position = (long)position;
            stream.CopyTo(copy);
            stream.Position = at;
            copy.Position = 0;
            return new RandomAccessStream(copy);
        }

        /// <summary>
        /// The options are ignored, and the read runs synchronously with a single Read call. The
        /// cast means only buffers made by this stub, as by AsBuffer, can be passed, while the
        /// platform accepts any IBuffer.
        /// </summary>
        public IAsyncOperation<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
        {
            var target = (Buffer)buffer;
            target.Length = (uint)stream.Read(target.Data, target.Offset, (int)Math.Min(count, target.Capacity));
            return Task.FromResult(buffer).AsAsyncOperation();
        }

        public IAsyncOperation<uint> WriteAsync(IBuffer buffer)
        {
            var source = (Buffer)buffer;
            stream.Write(source.Data, source.Offset, (int)source.Length);
            return Task.FromResult(source.Length).AsAsyncOperation();
        }

        public void Dispose() => stream.Dispose();
    }

    public sealed class InMemoryRandomAccessStream : RandomAccessStream
    {
        public InMemoryRandomAccessStream() : base(new MemoryStream()) { }
    }

    public sealed class DataWriter
    {
        readonly IRandomAccessStream stream;
        readonly MemoryStream pending = new MemoryStream();

        public DataWriter(IRandomAccessStream stream) { this.stream = stream; }

        public ByteOrder ByteOrder { get; set; } = ByteOrder.BigEndian;

        public void WriteInt16(short value)
        {
            var bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian != (ByteOrder == ByteOrder.LittleEndian)) Array.Reverse(bytes);
            pending.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The platform's writer writes at the stream's current position and advances it. This stub
        /// always appends the pending bytes at the end, then puts the position back where it was.
        /// </summary>
        public IAsyncOperation<uint> StoreAsync()
        {
            var bytes = pending.ToArray();
            pending.SetLength(0);
            var end = stream.AsStream();
            var at = end.Position;
            end.Position = end.Length;
            end.Write(bytes, 0, bytes.Length);
            end.Position = at;
            return Task.FromResult((uint)bytes.Length).AsAsyncOperation();
        }

        /// <summary>
        /// Nothing is flushed in this stub, whereas the platform flushes the underlying stream.
        /// </summary>
        public IAsyncOperation<bool> FlushAsync() => Task.FromResult(true).AsAsyncOperation();
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source) => new global::Windows.Storage.Streams.Buffer(source, 0, source.Length, source.Length);
    }
}

namespace System.IO
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static global::Windows.Storage.Streams.IRandomAccessStream AsRandomAccessStream(this Stream stream) => new global::Windows.Storage.Streams.RandomAccessStream(stream);
        public static Stream AsStreamForRead(this global::Windows.Storage.Streams.IInputStream stream) => ((global::Windows.Storage.Streams.RandomAccessStream)stream).AsStream();
        public static Stream AsStreamForWrite(this global::Windows.Storage.Streams.IRandomAccessStream stream) => stream.AsStream();
    }
}

namespace System
{
    using global::Windows.Foundation;

    /// <summary>
    /// On the platform, GetResults throws if called before the operation has completed, instead of
    /// waiting.
    /// </summary>
    public static class AsyncResults
    {
        /// <summary>GetResults waits for the operation, as the callers that call it synchronously expect.</summary>
        public static TResult GetResults<TResult>(this IAsyncOperation<TResult> operation) => operation.GetAwaiter().GetResult();
    }
}
