/*
 * Implements ITranscribeSpeechCommand by passing each speech command straight to the injected
 * transcription middleware, which decides how audio becomes a Transcription.
 */
using System.Threading.Tasks;
using Google.Cloud.Speech.V1;
using Microsoft.Extensions.Logging;
using TaskManager.Client.Api.Speech.Middlewares;
namespace TaskManager.Client.Api.Speech
{
    public class SpeechTranscriptionService : ITranscribeSpeechCommand
    {
        private readonly ISpeechCommandTranscriptionMiddleware _middleware;
        private readonly ILogger _logger;

        public SpeechTranscriptionService(ILoggerFactory loggerFactory,
            ISpeechCommandTranscriptionMiddleware middleware)
        {
            _logger = loggerFactory.CreateLogger("Speech.Commands.Transcription.Service");
            _middleware = middleware;
        }

        public Task<Transcription> Transcribe(SpeechCommand speechCommand)
        {
            // The middleware's task is returned as is, with no wrapping or error handling.
            return _middleware.Transcribe(speechCommand);
        }
    }
}
