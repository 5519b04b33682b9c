/*
 * Re-encodes every speech command to AAC through an ffmpeg session, whatever its incoming
 * encoding, then sets its stream, sample rate and encoding before calling the next middleware. The
 * session and output stream stay open until the next middleware returns, since it reads the
 * converted audio.
 */
using Microsoft.Extensions.Logging;

namespace TaskManager.Client.Api.Speech.Middlewares;

public class ConvertToAacMiddleware : ISpeechCommandTranscriptionMiddleware
{
    private readonly IFfmpegSessionFactory _ffmpegSessions;
    private readonly ILogger _logger;
    private readonly ISpeechCommandTranscriptionMiddleware _next;

    public ConvertToAacMiddleware(
        ILoggerFactory loggerFactory,
        ISpeechCommandTranscriptionMiddleware next, IFfmpegSessionFactory ffmpegSessions)
    {
        _logger = loggerFactory.CreateLogger("Speech.Commands.Transcription.Middleware.AacConverter");
        _next = next;
        _ffmpegSessions = ffmpegSessions;
    }

    public async Task<Transcription> Transcribe(SpeechCommand command)
    {
        var userProfile = command.Context.User;

        await using var ffmpegSession = _ffmpegSessions.CreateForStream(userProfile, command.CommandStream);
        await using var outputStream = await ffmpegSession.ConvertToAacStream();

        command.CommandStream = outputStream;
        // The rate is set as a fixed value here, because no rate is passed to the conversion call.
        command.SampleRate = 48000;
        command.Encoding = AudioEncoding.Aac;

        return await _next.Transcribe(command);
    }
}
