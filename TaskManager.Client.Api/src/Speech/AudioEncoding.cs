/*
 * Audio encodings with fixed numeric values; no member uses 8, and Aac through Wav take 100 to
 * 103.
 */
namespace TaskManager.Client.Api.Speech
{
    public enum AudioEncoding
    {
        Unspecified = 0,
        Linear16 = 1,
        Flac = 2,
        Mulaw = 3,
        Amr = 4,
        AmrWb = 5,
        OggOpus = 6,
        SpeexWithHeaderByte = 7,
        WebmOpus = 9,
        Aac = 100,
        Mp4Aac = 101,
        Mp3 = 102,
        Wav = 103
    }
}
