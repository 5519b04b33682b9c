/*
 * Builds FfmpegSession instances that run the ffmpeg executable whose path is read once from the
 * "ffmpeg:path" configuration key. Each session works in an "ffmpeg" folder under the user
 * profile's base path, and that folder is created when it is needed.
 */
using System.IO;
using Microsoft.Extensions.Configuration;
using TaskManager.Application;
using TaskManager.Infrastructure.Ffmpeg;

namespace TaskManager.Client.Api.Speech;

public class FfmpegSessionFactory : IFfmpegSessionFactory
{
    private readonly string _ffmpegPath;

    public FfmpegSessionFactory(
        IConfiguration configuration)
    {
        _ffmpegPath =
            configuration
                .GetValue<string>(
                    "ffmpeg:path");
    }

    public FfmpegSession CreateForStream(
        UserProfile profile,
        Stream inputStream)
    {
        var workingDirectory =
            Path.Join(
                profile.BasePath,
                "ffmpeg");

        // The folder is created only when it is missing, so repeated sessions for one profile
        // share it.
        if (!Directory.Exists(
                workingDirectory))
        {
            try
            {
                Directory.CreateDirectory(
                    workingDirectory);
            }
            catch
            {
            }
        }

        return new FfmpegSession(
            _ffmpegPath,
            workingDirectory,
            inputStream);
    }
}
