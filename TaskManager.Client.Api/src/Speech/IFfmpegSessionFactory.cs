/*
 * Creates an Ffmpeg session that reads from an input stream, for a given user profile.
 */
using System.IO;
using TaskManager.Application;
using TaskManager.Infrastructure.Ffmpeg;

namespace TaskManager.Client.Api.Speech
{
    public interface IFfmpegSessionFactory
    {
        FfmpegSession CreateForStream(UserProfile profile, Stream inputStream);
    }
}
