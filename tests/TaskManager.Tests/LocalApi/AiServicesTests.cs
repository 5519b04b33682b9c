/*
 * Each test calls the running program's local API through SignedInProgram's client and reads the
 * JSON answers with JObject; results produced in the background are polled with Until. Wav builds
 * a short recording in memory, which the speech, transcription and ffmpeg tests send. The parser
 * test adds two collaborators first and waits until both are listed before it recognizes any text.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// Issue summaries, speech commands, transcriptions and parameter recognition through the running
/// program and the central server stand-in's AI routes (which answer from the input's text).
/// Recordings are converted with ffmpeg before they are transcribed.
/// </summary>
public class AiServicesTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    [Fact]
    public async Task IssueSummary_Requested_IsAvailableOnTheIssueCreatedWithIt()
    {
        // The summary is requested first. Its summaryId then goes into the new issue, and Until
        // waits for the summary status to become Available.
        using var requested = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("issues/summaries"), new { input = "The tap leaks. Call the plumber." });
        var summaryId = (string)JObject.Parse(await requested.Content.ReadAsStringAsync())["summaryId"]!;
        var issueId = await program.PostForId("issues", new { title = "Tap", summaryId });

        var issue = await program.Until($"issues/{issueId}", i => (string?)i["data"]?["summary"]?["status"] == "Available");

        // The expected text is the first sentence of the input.
        Assert.Equal("The tap leaks.", (string?)issue!["data"]!["summary"]!["content"]!["text"]);
    }

    [Fact]
    public async Task ParametersRecognition_OfTwoLines_GivesTitleAndDescription()
    {
        // The recognition engine is chosen by the query string. The two lines of text must become
        // the title and a single description block.
        using var recognized = await program.Http.PutAsJsonAsync(
            SignedInProgram.Versioned("issues/parameters/recognize?parametersRecognitionEngine=Llm"),
            new { text = "Call the plumber\nabout the leaking tap" });
        Assert.Equal(HttpStatusCode.OK, recognized.StatusCode);

        var parameters = JObject.Parse(await recognized.Content.ReadAsStringAsync());

        Assert.Equal("Call the plumber", (string?)parameters["title"]);
        Assert.Equal("about the leaking tap", (string?)Assert.Single(parameters["descriptionContents"]!)["text"]);
        // The text names no list, and MyIssues is the list expected back.
        Assert.Equal("MyIssues", (string?)parameters["targetList"]);
    }

    [Fact]
    public async Task ParametersRecognition_ByParser_AssignsOnlyARealCollaboratorNamedAtTheStart()
    {
        (await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("users/virtual"), new { displayName = "Zed", email = "zed@example.com" })).Dispose();
        (await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("collaborators"), new { userId = "7654321", displayName = "Sam Lee", originalDisplayName = "Sam Lee", email = "sam@example.com" })).Dispose();
        // Recognition needs both users listed as collaborators; the count reaches 2 only when both
        // Zed and Sam Lee are present.
        await program.Until("collaborators", list => list.Count(c => (string?)c["displayName"] is "Zed" or "Sam Lee") == 2);

        // A virtual user is not assigned, even when the name is a single word.
        using var virtualNamed = await program.Http.PutAsJsonAsync(
            SignedInProgram.Versioned("issues/parameters/recognize?parametersRecognitionEngine=Parser"), new { text = "Zed buy milk" });
        Assert.Equal(HttpStatusCode.OK, virtualNamed.StatusCode);
        var unassigned = JObject.Parse(await virtualNamed.Content.ReadAsStringAsync());
        Assert.Equal("Zed buy milk", (string?)unassigned["title"]);
        Assert.Equal(JTokenType.Null, unassigned["assignee"]!.Type);

        // The title ends at the first dot, before the whole name.
        using var dotInName = await program.Http.PutAsJsonAsync(
            SignedInProgram.Versioned("issues/parameters/recognize?parametersRecognitionEngine=Parser"), new { text = "Sam. Lee buy milk" });
        Assert.Equal(HttpStatusCode.OK, dotInName.StatusCode);
        // Sam Lee is matched across the dot and assigned by the userId given when the collaborator
        // was added.
        Assert.Equal("7654321", (string?)JObject.Parse(await dotInName.Content.ReadAsStringAsync())["assignee"]!["userId"]);
    }

    [Fact]
    public async Task SpeechCommand_ParsesARecording_WhoseUploadIsReadBackThroughItsTemporaryUrl()
    {
        var recording = Wav();

        // The byte array travels inside the JSON body, where System.Text.Json writes it as base64.
        using var parsed = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("speech/commands/issues/parse"),
            new { speechCommandBytes = recording, commandAudioEncoding = "wav", commandLanguage = "en" });
        Assert.Equal(HttpStatusCode.OK, parsed.StatusCode);

        var draft = JObject.Parse(await parsed.Content.ReadAsStringAsync());
        // Reads the recording's URL from the first entry of the draft's "desription" array.
        var url = (string)draft["desription"]![0]!["recording"]!["url"]!;
        Assert.StartsWith("local://api/", url);
        Assert.Equal(recording, await program.Http.GetByteArrayAsync(url["local://api/".Length..]));
    }

    [Fact]
    public async Task Transcription_OfAWavRecording_IsConvertedAndAnswered()
    {
        using var transcribed = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned("transcriptions"),
            new { recordingBytes = Wav(), recordingAudioEncoding = "wav", recordingLanguage = "en" });

        // The stand-in transcribes text only, so silence converted to AAC comes back with no text.
        Assert.Equal(HttpStatusCode.OK, transcribed.StatusCode);
        Assert.Equal("", (string?)JObject.Parse(await transcribed.Content.ReadAsStringAsync())["text"]);
    }

    [Fact]
    public async Task Transcription_RecordingConversion_WorksInAFolderWhosePathHasASpace()
    {
        // The folder name holds spaces (it starts with "app data "), and the finally block deletes
        // the folder with everything in it.
        var folder = Directory.CreateTempSubdirectory("app data ").FullName;
        try
        {
            // The session takes the ffmpeg executable name, the working folder and the recording
            // as a stream.
            await using var session = new TaskManager.Infrastructure.Ffmpeg.FfmpegSession("ffmpeg", folder, new MemoryStream(Wav()));

            await using var aac = await session.ConvertToAacStream();

            Assert.True(aac.Length > 0);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    /// <summary>A tenth of a second of 16 kHz mono silence.</summary>
    private static byte[] Wav()
    {
        // 1600 samples at 16 000 Hz last a tenth of a second; at 2 bytes each, the data chunk is
        // 3200 bytes.
        const int samples = 1600;
        using var wav = new MemoryStream();
        // leaveOpen keeps the MemoryStream from being closed along with the writer. Ending the
        // block flushes the writer before ToArray reads the bytes.
        using (var writer = new BinaryWriter(wav, Encoding.ASCII, leaveOpen: true))
        {
            // The u8 literals are written as raw bytes, without the length prefix that
            // BinaryWriter puts before a string.
            writer.Write("RIFF"u8);
            // RIFF size is the 36 header bytes that follow this field plus the data: 36 + 3200 =
            // 3236.
            writer.Write(36 + samples * 2);
            writer.Write("WAVEfmt "u8);
            // The fmt chunk is 16 bytes long and declares PCM format 1, one channel and 16 000
            // samples a second.
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(16000);
            // Byte rate is 16 000 × 2 = 32 000, followed by a block align of 2 bytes and 16 bits
            // per sample.
            writer.Write(32000);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write("data"u8);
            // Data chunk size, followed by 3200 zero bytes of silence.
            writer.Write(samples * 2);
            writer.Write(new byte[samples * 2]);
        }

        return wav.ToArray();
    }
}
