/*
 * Turns a recording's raw bytes into a transcription result. The bytes are wrapped in a memory
 * stream and sent to the injected transcription service as a speech command, along with the
 * language, an encoding looked up from a file extension and the injected user profile. A failed
 * transcription gives a result that only carries the failure flag; otherwise the result holds the
 * formatted text and the confidence.
 */
using TaskManager.Application;

namespace TaskManager.Client.Api.Speech;

public record RecordingTranscriptionResult
{
    public string? Text { get; init; } = null;
    public double? Confidence { get; init; } = null;
    public bool Failed { get; init; } = false;
}

public class RecordingTranscriber : ITranscribeRecording
{
    private readonly ITranscribeSpeechCommand _transcriptionService;
    private readonly UserProfile _userProfile;

    public RecordingTranscriber(ITranscribeSpeechCommand transcriptionService, UserProfile userProfile)
    {
        _transcriptionService = transcriptionService;
        _userProfile = userProfile;
    }
    
    public async Task<RecordingTranscriptionResult> Transcribe(
        byte[] recordingBytes, 
        string recordingLanguage, 
        string recordingAudioEncoding)
    {
        Stream recordingStream = new MemoryStream(recordingBytes);
        
        try
        {
            var transcription = await _transcriptionService.Transcribe(new SpeechCommand
            {
                CommandStream = recordingStream,
                CommandLanguage = recordingLanguage,
                Encoding = AudioEncodings.FromFileExtension(recordingAudioEncoding),
                Context = new SpeechCommandContext { User = _userProfile }
            });

            // On failure the method returns before formatting, so Text and Confidence stay null.
            if (transcription.Failed)
            {
                return new RecordingTranscriptionResult { Failed = true };
            }
            
            return new RecordingTranscriptionResult
            {
                Text = TranscriptionText.Format(transcription),
                Confidence = transcription.Confidence,
            };
        }
        finally
        {
            // The finally block disposes the stream even when the service call throws.
            if (recordingStream != null)
            {
                await recordingStream.DisposeAsync();
            }
        }
    }
}
