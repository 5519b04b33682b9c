// Stand-in for the Serilog.Sinks.Http package (not served by NuGet here): a sink that buffers events in
// size-rolled files and ships them in batches over HTTP.
using System.Text;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;

namespace Serilog.Sinks.Http;

/// <summary>
/// Each event is written as one line to the current buffer file ("{base}-000001.json", ...); a new
/// file is started when the current one reaches the size limit and only the newest files up to the
/// count limit are kept. A timer posts the buffered lines in batches and deletes a file once it is
/// shipped and no longer written to; a failed post is retried on the next tick.
/// </summary>
public class DurableFileSizeRolledHttpSink : ILogEventSink, IDisposable
{
    private static readonly TimeSpan Period = TimeSpan.FromSeconds(2);

    private readonly string _requestUri;
    private readonly string _bufferBaseFileName;
    private readonly long? _bufferFileSizeLimitBytes;
    private readonly int? _retainedBufferFileCountLimit;
    private readonly int _batchPostingLimit;
    private readonly ITextFormatter _textFormatter;
    private readonly IBatchFormatter _batchFormatter;
    private readonly IHttpClient _httpClient;
    private readonly object _writeLock = new();
    private readonly SemaphoreSlim _shipLock = new(1, 1);
    private readonly Timer _timer;
    /// <summary>
    /// Shipped positions are kept only in memory, so after a restart every line still in a buffer
    /// file is posted again; the real package keeps them in a bookmark file beside the buffer.
    /// </summary>
    private readonly Dictionary<string, long> _shippedPositions = new();
    private string _currentFile;

    public DurableFileSizeRolledHttpSink(
        string requestUri,
        string bufferBaseFileName,
        long? bufferFileSizeLimitBytes,
        int? retainedBufferFileCountLimit,
        int batchPostingLimit,
        ITextFormatter textFormatter,
        IBatchFormatter batchFormatter,
        IHttpClient httpClient)
    {
        _requestUri = requestUri ?? throw new ArgumentNullException(nameof(requestUri));
        _bufferBaseFileName = bufferBaseFileName ?? throw new ArgumentNullException(nameof(bufferBaseFileName));
        _bufferFileSizeLimitBytes = bufferFileSizeLimitBytes;
        _retainedBufferFileCountLimit = retainedBufferFileCountLimit;
        _batchPostingLimit = batchPostingLimit;
        _textFormatter = textFormatter ?? throw new ArgumentNullException(nameof(textFormatter));
        _batchFormatter = batchFormatter ?? throw new ArgumentNullException(nameof(batchFormatter));
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));

        var directory = Path.GetDirectoryName(Path.GetFullPath(_bufferBaseFileName));
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);

        _timer = new Timer(_ => ShipAsync().GetAwaiter().GetResult(), null, Period, Period);
    }

    public void Emit(LogEvent logEvent)
    {
        using var writer = new StringWriter();
        _textFormatter.Format(logEvent, writer);
        var line = writer.ToString().Replace("\r", "").Replace("\n", " ").Trim();
        if (line.Length == 0)
            return;

        lock (_writeLock)
        {
            var file = _currentFile ?? LastBufferFile() ?? NextBufferFile();
            if (_bufferFileSizeLimitBytes.HasValue && File.Exists(file) && new FileInfo(file).Length >= _bufferFileSizeLimitBytes.Value)
                file = NextBufferFile();
            _currentFile = file;
            File.AppendAllText(file, line + "\n", Encoding.UTF8);
            DropOldBufferFiles();
        }
    }

    /// <summary>
    /// Posts what is buffered, one batch a call to the HTTP client, until the files are shipped or a
    /// post fails.
    /// </summary>
    public async Task ShipAsync()
    {
        if (!await _shipLock.WaitAsync(0))
            return;
        try
        {
            foreach (var file in BufferFiles())
            {
                while (true)
                {
                    var (lines, endPosition) = ReadBatch(file);
                    if (lines.Count == 0)
                        break;

                    var payload = new StringWriter();
                    _batchFormatter.Format(lines, payload);
                    using var content = new StringContent(payload.ToString(), Encoding.UTF8, "application/json");
                    using var response = await _httpClient.PostAsync(_requestUri, content);
                    if (!response.IsSuccessStatusCode)
                        return;
                    _shippedPositions[file] = endPosition;
                }

                lock (_writeLock)
                {
                    if (file != _currentFile)
                    {
                        File.Delete(file);
                        _shippedPositions.Remove(file);
                    }
                }
            }
        }
        catch (Exception e) when (e is HttpRequestException or IOException or TaskCanceledException)
        {
            // The buffer keeps the events; the next tick tries again.
        }
        finally
        {
            _shipLock.Release();
        }
    }

    private (List<string> Lines, long EndPosition) ReadBatch(string file)
    {
        lock (_writeLock)
        {
            var lines = new List<string>();
            _shippedPositions.TryGetValue(file, out var position);
            using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            stream.Position = Math.Min(position, stream.Length);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            var text = reader.ReadToEnd();
            var consumed = 0;
            while (lines.Count < _batchPostingLimit)
            {
                var end = text.IndexOf('\n', consumed);
                if (end < 0)
                    break;
                lines.Add(text.Substring(consumed, end - consumed));
                consumed = end + 1;
            }
            return (lines, stream.Length == 0 ? 0 : Math.Min(position, stream.Length) + Encoding.UTF8.GetByteCount(text.Substring(0, consumed)));
        }
    }

    private string[] BufferFiles()
    {
        var directory = Path.GetDirectoryName(Path.GetFullPath(_bufferBaseFileName))!;
        var prefix = Path.GetFileName(_bufferBaseFileName) + "-";
        return Directory.GetFiles(directory, prefix + "*.json").OrderBy(x => x, StringComparer.Ordinal).ToArray();
    }

    private string LastBufferFile() => BufferFiles().LastOrDefault();

    private string NextBufferFile()
    {
        var last = LastBufferFile();
        var number = 0;
        if (last != null)
            int.TryParse(Path.GetFileNameWithoutExtension(last).Split('-').Last(), out number);
        return $"{Path.GetFullPath(_bufferBaseFileName)}-{number + 1:000000}.json";
    }

    private void DropOldBufferFiles()
    {
        if (!_retainedBufferFileCountLimit.HasValue)
            return;
        var files = BufferFiles();
        foreach (var file in files.Take(Math.Max(0, files.Length - _retainedBufferFileCountLimit.Value)))
        {
            File.Delete(file);
            _shippedPositions.Remove(file);
        }
    }

    public void Dispose()
    {
        _timer.Dispose();
        ShipAsync().GetAwaiter().GetResult();
        _httpClient.Dispose();
    }
}
