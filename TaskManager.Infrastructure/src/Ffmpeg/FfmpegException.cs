/*
 * Exception carrying an ffmpeg process's nonzero exit code plus its captured standard output and
 * error text.
 */
using System;

namespace TaskManager.Infrastructure.Ffmpeg;

public class FfmpegException : Exception
{
    public FfmpegException(int exitCode, string output, string error)
        :base($"ffmpeg finished with exitCode code: {exitCode}.{Environment.NewLine}Output: {output},{Environment.NewLine}Error: {error}")
    {
    }
}
