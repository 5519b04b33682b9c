// Stand-in for the Google.Cloud.Speech.V1 package (not served here): only the members this program calls.
// No recogniser can be had, so a stream takes the configuration and audio and answers with no results.
namespace Google.Cloud.Speech.V1;

public class SpeechClient
{
    public static Task<SpeechClient> CreateAsync() => Task.FromResult(new SpeechClient());

    public StreamingRecognizeStream StreamingRecognize() => new();

    /// <summary>
    /// The configuration request must come first; the response stream ends once writing is complete.
    /// </summary>
    public class StreamingRecognizeStream
    {
        private readonly TaskCompletionSource _writeCompleted = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private bool _configured;

        public Task WriteAsync(StreamingRecognizeRequest request)
        {
            if (_writeCompleted.Task.IsCompleted)
                throw new InvalidOperationException("Writing is already complete.");

            if (request.StreamingConfig != null)
            {
                if (_configured)
                    throw new InvalidOperationException("The configuration is sent only once.");
                _configured = true;
            }
            else if (!_configured)
                throw new InvalidOperationException("The configuration must be sent before the audio.");

            return Task.CompletedTask;
        }

        public Task WriteCompleteAsync()
        {
            _writeCompleted.TrySetResult();
            return Task.CompletedTask;
        }

        public async IAsyncEnumerable<StreamingRecognizeResponse> GetResponseStream()
        {
            await _writeCompleted.Task;
            yield break;
        }
    }
}
