/*
 * Sends a speech command's audio to Google Cloud Speech-to-Text over a streaming recognize call
 * and turns the final results into a Transcription. Transcribe starts the upload, reads responses
 * at the same time, then awaits the upload. Any exception becomes a Transcription marked Failed
 * instead of being thrown. The first request carries the recognition config, with phrase hints
 * from a static per-language table plus the command's collaborator names. Later requests carry raw
 * audio chunks, and completing the writes closes the request side so the response stream can end.
 */
using System.Buffers;
using System.Collections.Frozen;
using Google.Cloud.Speech.V1;
using Google.Protobuf;
using Microsoft.Extensions.Logging;

namespace TaskManager.Client.Api.Speech.Middlewares;

public partial class GoogleApiClientMiddleware : ISpeechCommandTranscriptionMiddleware
{
    private readonly ILogger _logger;

    public GoogleApiClientMiddleware(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger("Speech.Commands.Transcription.Middleware.Google.Client");
    }

    public async Task<Transcription> Transcribe(SpeechCommand command)
    {
        try
        {
            // A new client and stream are created for each command.
            var speech = await SpeechClient.CreateAsync();
            var recognitionStream = speech.StreamingRecognize();

            // Not awaited yet, because sending audio and reading responses must run together while
            // the service streams results back during the upload.
            var sendVoiceCommandTask = SendVoiceCommandToTranscript(command, recognitionStream);
            var result = await TranscriptVoiceCommand(recognitionStream);
            // Awaited after the responses are drained so that an upload failure is rethrown here
            // and handled by the catch below rather than lost.
            await sendVoiceCommandTask;

            var (transcriptionLines, confidence) = result;

            return new Transcription
            {
                Lines = transcriptionLines,
                Confidence = confidence,
            };
        }
        catch (Exception e)
        {
            // Errors from client creation, upload or response reading all end here, so callers
            // must check Failed, since Lines stays empty and Confidence stays null.
            Log.TranscriptionFailed(_logger, e);
            return new Transcription { Failed = true };
        }
    }

    /// <summary>
    /// Keeps only final results and skips interim hypotheses, adding the best alternative of each
    /// final result as one line. Confidence ends as that of the last final result, not an average:
    /// finals at 0.9 and then 0.6 give 0.6, and it stays null if no final result arrives.
    /// </summary>
    private async Task<TranscriptionResponse> TranscriptVoiceCommand(
        SpeechClient.StreamingRecognizeStream recognitionStream)
    {
        var responseStream = recognitionStream.GetResponseStream();

        float? confidence = null;
        var transcriptionLines = new List<string>();

        await foreach (var item in responseStream)
        {
            foreach (var streamingRecognitionResult in item.Results)
            {
                if (!streamingRecognitionResult.IsFinal)
                {
                    continue;
                }

                // Ordering picks the highest-confidence alternative if several arrive; an empty
                // list makes First throw, which Transcribe turns into a failed result.
                var alternativeResult = streamingRecognitionResult
                    .Alternatives
                    .OrderByDescending(x => x.Confidence)
                    .First();

                transcriptionLines.Add(alternativeResult.Transcript);
                confidence = alternativeResult.Confidence;
            }
        }

        return new TranscriptionResponse(transcriptionLines, confidence);
    }

    /// <summary>
    /// The config request must go out before any audio, after which the stream is sent in chunks of
    /// up to 84000 bytes.
    /// </summary>
    private static async Task SendVoiceCommandToTranscript(
        SpeechCommand speechCommand,
        SpeechClient.StreamingRecognizeStream recognitionStream)
    {
        var pool = ArrayPool<byte>.Shared;
        // Rent may hand back a larger array, so each read is limited to the first 84000 bytes
        // through AsMemory.
        var buffer = pool.Rent(84000);

        try
        {
            // The static contexts are copied into a new list so that adding collaborator names
            // leaves the shared table unchanged, and a language with no entry starts with an empty
            // list.
            var speechContexts = SpeechContextsByLanguage.TryGetValue(speechCommand.CommandLanguage, out var contexts)
                ? new List<SpeechContext>(contexts)
                : [];

            // Collaborator names form one extra context with boost 20, above the static hints at
            // 15 and 10, and each name is cut to its first 100 characters.
            if (speechCommand.Context.CollaboratorsNames?.Any() == true)
            {
                speechContexts.Add(new SpeechContext
                {
                    Phrases =
                    {
                        speechCommand.Context.CollaboratorsNames.Select(x =>
                            x.Length > 100 ? x[..100] : x)
                    },
                    Boost = 20f,
                });
            }

            // This first request carries only configuration, falling back to 16000 Hz and en-US
            // when the sample rate or language is null.
            await recognitionStream.WriteAsync(new StreamingRecognizeRequest
            {
                StreamingConfig = new StreamingRecognitionConfig
                {
                    Config = new RecognitionConfig
                    {
                        Encoding = MapEncoding(speechCommand.Encoding),
                        SampleRateHertz = speechCommand.SampleRate ?? 16000,
                        LanguageCode = speechCommand.CommandLanguage ?? "en-US",
                        Model = "command_and_search",
                        EnableAutomaticPunctuation = true,
                        MaxAlternatives = 1,
                        UseEnhanced = true,
                        EnableSpokenPunctuation = true,
                        SpeechContexts = { speechContexts },
                    },
                }
            });

            int numBytes;

            // Loops until ReadAsync returns 0 at end of stream, and each chunk is copied into a
            // ByteString because the pooled buffer is overwritten by the next read.
            while ((numBytes = await speechCommand.CommandStream.ReadAsync(
                       buffer.AsMemory(0, 84000))) > 0)
            {
                await recognitionStream.WriteAsync(new StreamingRecognizeRequest
                {
                    AudioContent = ByteString.CopyFrom(buffer, 0, numBytes),
                });
            }

            // Half-closes the request side so that the service finishes and the response loop in
            // TranscriptVoiceCommand can end.
            await recognitionStream.WriteCompleteAsync();
        }
        finally
        {
            // Returned on both success and failure, and since every chunk was copied, no request
            // still refers to the buffer.
            pool.Return(buffer);
        }
    }

    /// <summary>
    /// A plain numeric cast, so it depends on the app's AudioEncoding values matching the numbers
    /// in Google's enum.
    /// </summary>
    private static RecognitionConfig.Types.AudioEncoding MapEncoding(AudioEncoding speechCommandEncoding)
    {
        return (RecognitionConfig.Types.AudioEncoding)speechCommandEncoding;
    }

    /// <summary>
    /// Built once when the type is initialized and shared by all commands, with full codes such as
    /// pl-PL as keys, so a bare code like pl finds no entry.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, SpeechContext[]> SpeechContextsByLanguage =
        BuildSpeechContexts();

    /// <summary>
    /// Only pl-PL gets entries here, as two contexts of phrase hints, one boosted at 15 and one at
    /// 10.
    /// </summary>
    private static IReadOnlyDictionary<string, SpeechContext[]> BuildSpeechContexts()
    {
        var contextByLang = new Dictionary<string, SpeechContext[]>();

        contextByLang.Add(
            "pl-PL",
            [
                new SpeechContext
                {
                    Phrases =
                    {
                        "Zadzwoniłbyś do",
                        "Zadzwoniłabyś do",
                        "Przedzwonić",
                        "Przedzwoniłbyś",
                        "Przedzwoniłabyś",

                        "Umówiłbyś",
                        "Umówiłabyś",

                        "Dałbyś znać",
                        "Dałabyś znać",
                        "Daj mu znać",
                        "Daj mi znać",
                        "Daj jej znać",

                        "Krok po kroku",
                        "Na maila",
                        "Na mailiku",
                        "mailika",
                        "Moim zdaniem",
                        "Pilnie",
                        "ASAP",
                        "next step",
                        "najszybciej jak możesz",
                    },
                    Boost = 15f,
                },
                new SpeechContext
                {
                    Phrases =
                    {
                        "Zadzwoń do",
                        "Daj znać", "Dasz znać",
                        "Słuchaj",
                        "Trzeba by", "Trzeba", "Wiesz co",
                        "Wiesz może",
                        "Ciekawy jestem", "Ciekawa jestem",
                        "Pomyślałem", "Pomyślałam",
                        "Tak myślę",
                        "Tak sobie myślę",
                        "Mógłbyś", "Mogłabyś",
                        "Może byśmy", "Możesz",
                        "Jesteś w stanie",
                        "Mam pomysł", "Mam taką sprawę", "Mam sprawę",
                        "Myślę, że",
                        "Myślę, czy",
                        "Myślałem, czy", "Myślałam, czy",
                        "Zerknij na",
                        "Proszę", "Prośba", "Prośba o",
                        "Podrzuć mi", "Podrzuciłbyś mi", "Podrzuciłabyś mi",
                        "Wyślij mi", "Wysłałbyś mi",
                        "Wysłałabyś mi",
                        "Przygotuj", "Przygotuj mi",
                        "Przygotowałbyś",
                        "Przygotowałabyś",
                        "Sprawdź", "Sprawdziłabyś",
                        "Sprawdziłbyś",
                        "Przemyśl", "Przemyślałbyś",
                        "Przemyślałabyś",
                        "Dowiedzieć się", "Dowiedziałbyś się",
                        "Dowiedziałabyś się",
                        "Zadanie",
                        "Potrzebuję",
                        "Potrzebne mi są", "Potrzebne mi jest",
                        "Chciałbym", "Chciałabym",
                        "Pomógłbyś mi", "Pomogłabyś mi",
                        "Zastanawiam się",
                        "Zastanawiałem się",
                        "Zastanawiałam się",
                        "sprawnie",
                    },
                    Boost = 10f,
                },
            ]);

        return contextByLang;
    }

    private static partial class Log
    {
        [LoggerMessage(0, LogLevel.Error, "Command transcription failed")]
        public static partial void TranscriptionFailed(ILogger logger, Exception exception);
    }

    /// <summary>
    /// Holds the lines and confidence gathered from the response stream, which Transcribe
    /// deconstructs.
    /// </summary>
    private record struct TranscriptionResponse(
        IReadOnlyCollection<string> TranscriptionLines,
        float? Confidence);
}
