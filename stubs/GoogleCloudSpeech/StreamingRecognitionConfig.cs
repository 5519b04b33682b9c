// Stand-in for the Google.Cloud.Speech.V1 package (not served here): only the members this program calls.
namespace Google.Cloud.Speech.V1;

public class StreamingRecognitionConfig
{
    public RecognitionConfig? Config { get; set; }
}
