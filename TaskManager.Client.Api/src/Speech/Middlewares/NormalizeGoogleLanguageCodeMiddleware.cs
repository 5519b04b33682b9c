/*
 * Rewrites a speech command's language into a region-qualified code before passing it down the
 * chain. Empty input becomes en-US, codes that already contain a hyphen pass unchanged, and known
 * two-letter codes map to a default region. A bare code outside the table throws UnknownLanguage,
 * which is not caught here, so the command never reaches the next middleware.
 */
using Google.Cloud.Speech.V1;
using Microsoft.Extensions.Logging;

namespace TaskManager.Client.Api.Speech.Middlewares;

using global::TaskManager.Application;
using global::TaskManager.ReadModel;
using Identity;

public partial class NormalizeGoogleLanguageCodeMiddleware : ISpeechCommandTranscriptionMiddleware
{
    private readonly ISpeechCommandTranscriptionMiddleware _next;
    private readonly ILogger _logger;

    public NormalizeGoogleLanguageCodeMiddleware(
        ILoggerFactory loggerFactory,
        ISpeechCommandTranscriptionMiddleware next)
    {
        _logger = loggerFactory.CreateLogger("Speech.Commands.Transcription.Middleware.Google.LanguageNormalizer");
        _next = next;
    }

    public async Task<Transcription> Transcribe(SpeechCommand command)
    {
        var languageCode = command.CommandLanguage;
        var normalizedLanguageCode = Normalize(languageCode);

        // Logged at trace level with the original value, even when nothing changed.
        Log.LanguageCodeNormalized(_logger, languageCode, normalizedLanguageCode);

        command.CommandLanguage = normalizedLanguageCode ?? "en-US";

        var transcription = await _next.Transcribe(command);

        return transcription;
    }

    private static string Normalize(string commandLanguage)
    {
        if (string.IsNullOrEmpty(commandLanguage))
        {
            return "en-US";
        }

        // Any value with a hyphen is returned as given, with no check of case or region, so both
        // en-GB and xx-YY pass unchanged.
        if (commandLanguage.Contains("-"))
        {
            return commandLanguage;
        }

        // Lower-cased before matching, so PL and pl both give pl-PL, no and nb both map to nb-NO,
        // and pt maps to pt-BR.
        return commandLanguage.ToLower() switch
        {
            "pl" => "pl-PL",
            "en" => "en-US",
            "de" => "de-DE",
            "fr" => "fr-FR",
            "it" => "it-IT",
            "es" => "es-ES",
            "pt" => "pt-BR",
            "sv" => "sv-SE",
            "no" => "nb-NO",
            "nb" => "nb-NO",
            "fi" => "fi-FI",
            _ => throw new UnknownLanguage(commandLanguage.ToLower()),
        };
    }

    public partial class Log
    {
        [LoggerMessage(0, LogLevel.Trace,
            "Language code normalized from {sourceLanguageCode} to {normalizedLanguageCode}")]
        public static partial void LanguageCodeNormalized(
            ILogger logger,
            string sourceLanguageCode,
            string normalizedLanguageCode);
    }
}
