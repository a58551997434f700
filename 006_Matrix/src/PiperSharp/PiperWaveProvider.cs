/*
 * Streams speech from an external process as NAudio audio. StartAsync launches the process, writes
 * the text plus a newline to its standard input, and wraps its standard output as raw mono PCM.
 * Read pulls from that output until it ends, and Dispose stops the process and releases the
 * stream.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using PiperSharp.Models;

namespace PiperSharp;

public class PiperWaveProvider : IWaveProvider, IDisposable
{
    private readonly PiperConfiguration _config;
    private Process _process;
    private RawSourceWaveStream _audioStream;

    public WaveFormat WaveFormat { get; }

    public PiperWaveProvider(PiperConfiguration config)
    {
        _config = config;
        // NAudio's two-argument WaveFormat is 16-bit PCM; the rate falls back to 16000 Hz when the
        // model has no audio settings.
        WaveFormat = new WaveFormat((int)(_config.Model.Audio?.SampleRate ?? 16000), 1);
    }

    public async Task StartAsync(string text, CancellationToken token)
    {
        // Tears down any earlier run so one instance drives at most one process.
        Dispose();

        var startInfo = new ProcessStartInfo
        {
            FileName = _config.ExecutableLocation,
            Arguments = _config.BuildArguments(),
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            WorkingDirectory = _config.WorkingDirectory,
            StandardOutputEncoding = System.Text.Encoding.UTF8
        };

        _process = Process.Start(startInfo) 
            ?? throw new InvalidOperationException("Could not start Piper process");

        // The local copy makes cancellation kill this run's process even if a later StartAsync
        // replaces _process.
        var process = _process;
        token.Register(() => 
        {
            try
            {
                if (!process.HasExited)
                    process.Kill();
            }
            catch { }
        });

        var buffer = Encoding.UTF8.GetBytes(text + Environment.NewLine);
        await _process.StandardInput.BaseStream.WriteAsync(buffer, 0, buffer.Length, token);
        await _process.StandardInput.BaseStream.FlushAsync(token);

        _audioStream = new RawSourceWaveStream(_process.StandardOutput.BaseStream, WaveFormat);
    }

    public int Read(byte[] buffer, int offset, int count)
    {
        // Returns 0 before StartAsync or after Dispose, which NAudio reads as end of stream.
        return _audioStream?.Read(buffer, offset, count) ?? 0;
    }

    public void Dispose()
    {
        _audioStream?.Dispose();
        _audioStream = null;

        if (_process != null && !_process.HasExited)
        {
            // Errors are ignored, for example when the process exits between the check and the
            // kill.
            try { _process.Kill(); }
            catch { }
        }
        _process?.Dispose();
        _process = null;
    }
}
