/*
 * Transcription middleware that reduces the command's language to a two-letter ISO code before
 * passing the command to the next middleware. A blank or missing code becomes "en". Otherwise the
 * culture lookup converts a code such as "en-US" to "en", and the change is logged at trace level.
 */
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Threading.Tasks;
using static TaskManager.Client.Api.Speech.Middlewares.NormalizeOpenAiLanguageCodeMiddleware.Log;

namespace TaskManager.Client.Api.Speech.Middlewares
{
    public partial class NormalizeOpenAiLanguageCodeMiddleware : ISpeechCommandTranscriptionMiddleware
    {
        private readonly ISpeechCommandTranscriptionMiddleware _next;
        private readonly ILogger _logger;

        public NormalizeOpenAiLanguageCodeMiddleware(ILoggerFactory loggerFactory, ISpeechCommandTranscriptionMiddleware next)
        {
            _logger = loggerFactory.CreateLogger($"Speech.Commands.Transcription.Middleware.OpenAi.LanguageNormalizer");
            _next = next;
        }

        public partial class Log
        {
            [LoggerMessage(
                EventId = 0,
                Level = LogLevel.Trace,
                Message = "Language code normalized from {sourceLanguageCode} to {normalizedLanguageCode}")]
            public static partial void LanguageCodeNormalized(ILogger logger, string sourceLanguageCode, string normalizedLanguageCode);
        }

        public async Task<Transcription> Transcribe(SpeechCommand command)
        {
            var code = command.CommandLanguage;
            string? normalized = null;

            if (!string.IsNullOrWhiteSpace(code))
            {
                // CultureInfo.GetCultureInfo throws CultureNotFoundException for a name .NET does
                // not recognise, and that exception propagates out of Transcribe.
                normalized = CultureInfo.GetCultureInfo(code).TwoLetterISOLanguageName;
                LanguageCodeNormalized(_logger, code, normalized);
            }

            // The command object is changed in place, so the next middleware and the caller both
            // see the normalized code.
            command.CommandLanguage = normalized ?? "en";

            var result = await _next.Transcribe(command);
            return result;
        }
    }
}
