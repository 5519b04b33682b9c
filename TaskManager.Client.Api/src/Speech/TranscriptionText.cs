/*
 * Joins non-blank lines with ". " after trimming spaces and dots from each, so ["Call Anna.", " "]
 * gives "Call Anna", and a null transcription gives null.
 */
namespace TaskManager.Client.Api.Speech;

public static class TranscriptionText
{
    public static string Format(Transcription? transcription)
    {
        if (transcription?.Lines is null)
        {
            return null;
        }

        return string.Join(". ",
            transcription.Lines
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim().Trim('.').Trim())).Trim();
    }
}
