// Stand-in for the Google.Cloud.Speech.V1 package (not served here): only the members this program calls.
using Google.Protobuf.Collections;

namespace Google.Cloud.Speech.V1;

public class SpeechContext
{
    public RepeatedField<string> Phrases { get; } = new();
    public float Boost { get; set; }
}
