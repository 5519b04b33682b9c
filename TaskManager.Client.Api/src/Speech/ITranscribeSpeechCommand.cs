/*
 * Asynchronously turns a spoken SpeechCommand into a Transcription.
 */
using System.Threading.Tasks;
using TaskManager.Application.Issues;

namespace TaskManager.Client.Api.Speech
{
    public interface ITranscribeSpeechCommand
    {
        Task<Transcription> Transcribe(SpeechCommand speechCommand);
    }
}
