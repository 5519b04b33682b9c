/*
 * Converts AAC speech commands to 16-bit linear PCM at 48 kHz through an ffmpeg session before
 * calling the next middleware, and passes commands in any other encoding through untouched. The
 * session and the converted stream are disposed only after the next middleware returns, because it
 * reads from that stream.
 */
using Microsoft.Extensions.Logging;

namespace TaskManager.Client.Api.Speech.Middlewares;

public class ConvertAacToLinear16Middleware : ISpeechCommandTranscriptionMiddleware
{
    private readonly IFfmpegSessionFactory _ffmpegSessions;
    private readonly ILogger _logger;
    private readonly ISpeechCommandTranscriptionMiddleware _next;

    public ConvertAacToLinear16Middleware(
        ILoggerFactory loggerFactory,
        ISpeechCommandTranscriptionMiddleware next, IFfmpegSessionFactory ffmpegSessions)
    {
        _logger = loggerFactory.CreateLogger("Speech.Commands.Transcription.Middleware.AacToLinear16Converter");
        _next = next;
        _ffmpegSessions = ffmpegSessions;
    }

    public async Task<Transcription> Transcribe(SpeechCommand command)
    {
        if (command.Encoding != AudioEncoding.Aac)
        {
            return await _next.Transcribe(command);
        }

        const int targetSampleRate = 48000;

        var userProfile = command.Context.User;

        await using var ffmpegSession = _ffmpegSessions.CreateForStream(userProfile, command.CommandStream);
        await using var outputStream =
            await ffmpegSession.ConvertToLinearPcmStream(targetSampleRate);

        // The stream, sample rate and encoding are replaced together so that later middlewares
        // describe the converted bytes and not the original AAC.
        command.CommandStream = outputStream;
        command.SampleRate = targetSampleRate;
        command.Encoding = AudioEncoding.Linear16;

        return await _next.Transcribe(command);
    }
}
