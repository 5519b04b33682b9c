// Stand-in for the Google.Cloud.Speech.V1 package (not served here): only the members this program calls.
using Google.Protobuf.Collections;

namespace Google.Cloud.Speech.V1;

public class StreamingRecognitionResult
{
    public bool IsFinal { get; set; }
    public RepeatedField<SpeechRecognitionAlternative> Alternatives { get; } = new();
}
