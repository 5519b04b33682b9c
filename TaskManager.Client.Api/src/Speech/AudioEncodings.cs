/*
 * Translates between audio file extensions and AudioEncoding values in both directions, with "m4a"
 * as the fallback extension. The two maps are not inverses: Aac and Mp4Aac both give "m4a", which
 * reads back as Mp4Aac, and Linear16 gives "wav", which reads back as Wav.
 */
using System;

namespace TaskManager.Client.Api.Speech;

public static class AudioEncodings
{
    private const string DefaultFileExtension = "m4a";

    public static AudioEncoding FromFileExtension(
        string fileExtension)
    {
        // Leading dots are trimmed and case is ignored, so ".MP3" becomes "mp3" and maps to Mp3. A
        // null input stays null through the ?. chain and falls to Unspecified, as does any
        // unlisted extension.
        return fileExtension
            ?.TrimStart(
                '.')
            .ToLowerInvariant() switch
        {
            "aac" =>
                AudioEncoding.Aac,
            DefaultFileExtension =>
                AudioEncoding.Mp4Aac,
            "mp4" =>
                AudioEncoding.Mp4Aac,
            "webm" =>
                AudioEncoding.WebmOpus,
            "ogg" =>
                AudioEncoding.OggOpus,
            "oga" =>
                AudioEncoding.OggOpus,
            "mp3" =>
                AudioEncoding.Mp3,
            "mpeg" =>
                AudioEncoding.Mp3,
            "mpga" =>
                AudioEncoding.Mp3,
            "wav" =>
                AudioEncoding.Wav,
            "flac" =>
                AudioEncoding.Flac,
            _ => AudioEncoding.Unspecified
        };
    }


    public static string GetFileExtension(
        AudioEncoding encoding)
    {
        // Unspecified and any value not listed here fall back to the default "m4a".
        return encoding switch
        {
            AudioEncoding.Aac =>
                DefaultFileExtension,
            AudioEncoding.Mp4Aac =>
                DefaultFileExtension,
            AudioEncoding.WebmOpus =>
                "webm",
            AudioEncoding.OggOpus =>
                "ogg",
            AudioEncoding.Mp3 =>
                "mp3",
            AudioEncoding.Wav =>
                "wav",
            AudioEncoding.Linear16 =>
                "wav",
            AudioEncoding.Flac =>
                "flac",
            _ =>
                DefaultFileExtension
        };
    }
}
