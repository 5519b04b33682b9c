/*
 * Final transcription step that sends the command audio to the "transcriptions" endpoint of a
 * named HTTP client and maps the JSON reply to a Transcription. The audio stream is read fully
 * into memory and posted as a byte array, together with the language and a file extension derived
 * from the encoding. Any exception in the exchange, including a non-success status from
 * EnsureSuccessStatusCode, is logged and turned into a failed Transcription, so this method
 * reports failure through its result rather than by throwing.
 */
using System.Net.Http;
using Microsoft.Extensions.Logging;
using TaskManager.Infrastructure.Net.Http;
using System.IO;
using TaskManager.Infrastructure.Http;
using System.Threading.Tasks;
using static TaskManager.Client.Api.Speech.Middlewares.OpenAiClientMiddleware.Log;
using System.Net.Http.Json;

namespace TaskManager.Client.Api.Speech.Middlewares
{
    public partial class OpenAiClientMiddleware : ISpeechCommandTranscriptionMiddleware
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger _logger;

        public OpenAiClientMiddleware(IHttpClientFactory httpClientFactory, ILoggerFactory loggerFactory)
        {
            _httpClientFactory = httpClientFactory;
            _logger = loggerFactory.CreateLogger($"Speech.Commands.Transcription.Middleware.OpenAi.Client");
        }

        public static partial class Log
        {
            [LoggerMessage(
                EventId = 0,
                Level = LogLevel.Error,
                Message = "Command transcription failed")]
            public static partial void TranscriptionFailed(ILogger logger, System.Exception exception);
        }

        /// <summary>
        /// Shape of the endpoint's JSON reply; Failed marks a transcription error that arrives with
        /// a successful HTTP status.
        /// </summary>
        public class TranscriptionResponse
        {
            public string Transcription { get; set; }
            public bool Failed { get; set; }
        }

        public async Task<Transcription> Transcribe(SpeechCommand command)
        {
            try
            {
                using var client = _httpClientFactory.CreateClient("TranscriptionsHttpClient");
                using var ms = new MemoryStream();
                using var request = new HttpRequestMessage(HttpMethod.Post, "transcriptions");

                await command.CommandStream.CopyToAsync(ms);

                request.SetUserProfile(command.Context.User);
                request.Content = new TaskManager.Infrastructure.Http.JsonContent(new
                {
                    audio = ms.ToArray(),
                    language = command.CommandLanguage,
                    format = AudioEncodings.GetFileExtension(command.Encoding)
                });

                using var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();

                var data = await response.Content.ReadFromJsonAsync<TranscriptionResponse>();

                if (data.Failed)
                {
                    return new Transcription { Failed = true };
                }

                // A successful reply becomes a single line with confidence 1, because the reply
                // carries no score of its own.
                return new Transcription
                {
                    Lines = [data.Transcription],
                    Confidence = 1
                };
            }
            catch (System.Exception ex)
            {
                TranscriptionFailed(_logger, ex);
                return new Transcription { Failed = true };
            }
        }
    }
}
