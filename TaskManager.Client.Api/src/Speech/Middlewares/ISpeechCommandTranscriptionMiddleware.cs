/*
 * Middleware contract that transcribes a SpeechCommand, with the same shape as
 * ITranscribeSpeechCommand.
 */
using System.Threading.Tasks;
using TaskManager.Application.Issues;

namespace TaskManager.Client.Api.Speech.Middlewares
{
    public interface ISpeechCommandTranscriptionMiddleware
    {
        Task<Transcription> Transcribe(SpeechCommand command);
    }
}
