// Stand-in for the Google.Cloud.Speech.V1 package (not served here): only the members this program calls.
using Google.Protobuf;

namespace Google.Cloud.Speech.V1;

public class StreamingRecognizeRequest
{
    public StreamingRecognitionConfig? StreamingConfig { get; set; }
    public ByteString AudioContent { get; set; } = ByteString.Empty;
}
