// Stand-in for the Google.Cloud.Speech.V1 package (not served here): only the members this program calls.
using Google.Protobuf.Collections;

namespace Google.Cloud.Speech.V1;

public class RecognitionConfig
{
    public Types.AudioEncoding Encoding { get; set; }
    public int SampleRateHertz { get; set; }
    public string LanguageCode { get; set; } = "";
    public string Model { get; set; } = "";
    public bool EnableAutomaticPunctuation { get; set; }
    public int MaxAlternatives { get; set; }
    public bool UseEnhanced { get; set; }
    public bool EnableSpokenPunctuation { get; set; }
    public RepeatedField<SpeechContext> SpeechContexts { get; } = new();

    public static class Types
    {
        /// <summary>
        /// Numbered as the program's own Speech.AudioEncoding, which is cast to this type.
        /// </summary>
        public enum AudioEncoding
        {
            EncodingUnspecified = 0,
            Linear16 = 1,
            Flac = 2,
            Mulaw = 3,
            Amr = 4,
            AmrWb = 5,
            OggOpus = 6,
            SpeexWithHeaderByte = 7,
            WebmOpus = 9,
        }
    }
}
