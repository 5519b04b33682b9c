/*
 * Sends each command either to a transcoding middleware or straight to the next one, based on the
 * "speech:transcode" setting read once at construction.
 */
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;

namespace TaskManager.Client.Api.Speech.Middlewares
{
    public class TranscodeWhenEnabledMiddleware : ISpeechCommandTranscriptionMiddleware
    {
        private readonly bool _transcodingEnabled;
        private readonly ISpeechCommandTranscriptionMiddleware _transcoding;
        private readonly ISpeechCommandTranscriptionMiddleware _next;

        public TranscodeWhenEnabledMiddleware(IConfiguration configuration, ISpeechCommandTranscriptionMiddleware transcoding, ISpeechCommandTranscriptionMiddleware next)
        {
            // An absent key defaults to true, so transcoding runs unless the setting is false.
            _transcodingEnabled = configuration.GetValue<bool?>("speech:transcode") ?? true;
            _transcoding = transcoding;
            _next = next;
        }

        public Task<Transcription> Transcribe(SpeechCommand command)
        {
            if (!_transcodingEnabled) return _next.Transcribe(command);
            else return _transcoding.Transcribe(command);
        }
    }
}
