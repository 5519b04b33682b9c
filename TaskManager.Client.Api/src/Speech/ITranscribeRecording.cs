/*
 * Asynchronously transcribes raw recording bytes, with the language and the audio encoding both
 * passed as strings.
 */
using System.Threading.Tasks;

namespace TaskManager.Client.Api.Speech
{
    public interface ITranscribeRecording
    {
        Task<RecordingTranscriptionResult> Transcribe(byte[] recordingBytes, string recordingLanguage, string recordingAudioEncoding);
    }
}
