/*
 * Converts audio from a source stream with the ffmpeg executable. Each conversion copies the
 * stream to a temp input file, runs ffmpeg into a second temp file, and returns either an open
 * stream over that file or its path. DisposeAsync closes the stream and deletes both files, so
 * results stay usable only until the session is disposed. A nonzero ffmpeg exit becomes an
 * FfmpegException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace TaskManager.Infrastructure.Ffmpeg;

public class FfmpegSession : IAsyncDisposable
{
    private readonly string _ffmpegPath;
    private readonly string _tempPath;
    private readonly Stream _sourceStream;
    private string _inputPath;
    private string _outputPath;
    /// <summary>
    /// Owned by the session: callers get this same stream, so they must not use it after disposal.
    /// </summary>
    private FileStream _outputStream;

    public FfmpegSession(string ffmpegPath, string tempPath, Stream sourceStream)
    {
        _ffmpegPath = ffmpegPath;
        _tempPath = tempPath;
        _sourceStream = sourceStream;
    }

    public async Task<Stream> ConvertToLinearPcmStream(int sampleRate)
    {
        // A fresh GUID name per call keeps sessions sharing the temp directory from colliding.
        _inputPath = Path.Join(_tempPath, Guid.NewGuid().ToString());

        // The input file is closed before ffmpeg starts so the whole copy is flushed to disk; the
        // source stream is read from its current position.
        await using (var inputFile = File.OpenWrite(_inputPath))
        {
            await _sourceStream.CopyToAsync(inputFile);
        }
        _outputPath = Path.Join(_tempPath, Guid.NewGuid().ToString());
        // -y lets ffmpeg overwrite, and the output is headerless 16-bit little-endian mono; at
        // sampleRate 16000 that is 16000 × 2 = 32000 bytes per second of audio.
        var arguments = $"-y -i \"{_inputPath}\" -acodec pcm_s16le -f s16le -ac 1 -ar {sampleRate} \"{_outputPath}\"";
        var process = Process.Start(new ProcessStartInfo(_ffmpegPath, arguments)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        // Both pipes are read before waiting for exit, since a pipe whose buffer fills would block
        // ffmpeg and the wait would never end.
        var errorTask = process.StandardError.ReadToEndAsync();
        var outputTask = process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        if (process.ExitCode != 0)
        {
            // Output is redirected and drained while ffmpeg runs, so it can be reported here.
            var error = await errorTask;
            var output = await outputTask;
            throw new FfmpegException(process.ExitCode, output, error);
        }
        _outputStream = File.OpenRead(_outputPath);
        return _outputStream;
    }

    public async Task<Stream> ConvertToAacStream()
    {
        _inputPath = Path.Join(_tempPath, Guid.NewGuid().ToString());

        await using (var inputFile = File.OpenWrite(_inputPath))
        {
            await _sourceStream.CopyToAsync(inputFile);
        }
        _outputPath = Path.Join(_tempPath, Guid.NewGuid().ToString());
        // mp4 container with +faststart, which moves the index to the front of the file so
        // playback can begin before the whole file arrives.
        var arguments = $"-y -i \"{_inputPath}\" -acodec aac -f mp4 -movflags +faststart \"{_outputPath}\"";
        var process = Process.Start(new ProcessStartInfo(_ffmpegPath, arguments)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        var errorTask = process.StandardError.ReadToEndAsync();
        var outputTask = process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        if (process.ExitCode != 0)
        {
            var error = await errorTask;
            var output = await outputTask;
            throw new FfmpegException(process.ExitCode, output, error);
        }
        _outputStream = File.OpenRead(_outputPath);
        return _outputStream;
    }
    
    /// <summary>
    /// Unlike the stream variants, the caller gets a path, and that file is deleted when the
    /// session is disposed.
    /// </summary>
    public async Task<string> ConvertToAacFile()
    {
        _inputPath = Path.Join(_tempPath, Guid.NewGuid().ToString());
        await using (var inputFile = File.OpenWrite(_inputPath))
        {
            await _sourceStream.CopyToAsync(inputFile);
        }
        _outputPath = Path.Join(_tempPath, Guid.NewGuid().ToString());
        var arguments = $"-y -i \"{_inputPath}\" -acodec aac -f mp4 -movflags +faststart \"{_outputPath}\"";
        var process = Process.Start(new ProcessStartInfo(_ffmpegPath, arguments)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        var errorTask = process.StandardError.ReadToEndAsync();
        var outputTask = process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        if (process.ExitCode != 0)
        {
            var error = await errorTask;
            var output = await outputTask;
            throw new FfmpegException(process.ExitCode, output, error);
        }
        return _outputPath;
    }

    /// <summary>
    /// Each cleanup step has its own catch, so failing to close the stream or delete one file still
    /// lets the other files be removed; nothing is rethrown.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_outputStream is not null)
            {
                try
                {
                    // The stream is released before the deletions below because it holds the
                    // output file open, which would block deleting it on platforms that lock open
                    // files.
                    await _outputStream.DisposeAsync();
                    _outputStream.Close();
                }
                catch
                {
                    // ignored
                }
            }
            
            if (string.IsNullOrEmpty(_inputPath) is false)
            {
                try
                {
                    File.Delete(_inputPath);
                }
                catch
                {
                    // ignored
                }
            }
            
            if (string.IsNullOrEmpty(_outputPath) is false)
            {
                try
                {
                    File.Delete(_outputPath);
                }
                catch
                {
                    // ignored
                }
            }
        }
        catch
        {
            // ignored
        }
    }
}
