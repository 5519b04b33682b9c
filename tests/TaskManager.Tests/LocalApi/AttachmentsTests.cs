/*
 * Creates an issue and waits for it, then writes a PNG into the program's AppData folder. It runs
 * the three attachment steps: an upload intent that returns the attachment id, a content upload
 * from that file path, and the add to the issue; the last two are answered with 202 Accepted.
 * Until then waits for the attachment to stop loading before the download and the thumbnail are
 * checked.
 */
using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TaskManager.Tests.LocalApi;

/// <summary>
/// An issue's attachment: uploaded to the central server in the background, added to the issue,
/// downloaded and shown as a thumbnail, through the running program.
/// </summary>
public class AttachmentsTests(SignedInProgram program) : IClassFixture<SignedInProgram>
{
    [Fact]
    public async Task Attachment_UploadedAndAdded_IsListedOnTheIssueDownloadedAndThumbnailed()
    {
        var issueId = await program.PostForId("issues", new { title = "With a picture" });
        await program.Until($"issues/{issueId}", issue => issue.Type == JTokenType.Object);
        // The PNG bytes come from an inline base64 string, and the download must return them byte
        // for byte.
        var picture = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
        var source = Path.Combine(program.AppData, "picture.png");
        await File.WriteAllBytesAsync(source, picture);

        using var intent = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned($"issues/{issueId}/attachments/uploads"), new { fileName = "picture.png" });
        var attachmentId = (string)JObject.Parse(await intent.Content.ReadAsStringAsync())["attachmentId"]!;
        using var upload = await program.Http.PostAsJsonAsync(SignedInProgram.Versioned($"issues/{issueId}/attachments/{attachmentId}/content"), new { sourcePath = source });
        Assert.Equal(HttpStatusCode.Accepted, upload.StatusCode);
        using var added = await program.Http.PutAsJsonAsync(SignedInProgram.Versioned($"issues/{issueId}/attachments/{attachmentId}"), new { });
        Assert.Equal(HttpStatusCode.Accepted, added.StatusCode);

        // The upload runs in the background, so the poll waits until this attachment's isLoading
        // is false, passing 30 to lengthen Until's wait.
        var issue = await program.Until($"issues/{issueId}",
            i => i["data"]?["attachments"]?.Any(a => (string?)a["id"] == attachmentId && !(bool)a["isLoading"]!) == true, 30);
        var attachment = Assert.Single(issue!["data"]!["attachments"]!);
        Assert.True((bool)attachment["thumbnailAvailable"]!);

        Assert.Equal(picture, await program.Http.GetByteArrayAsync(SignedInProgram.Versioned($"issues/{issueId}/attachments/{attachmentId}")));
        using var thumbnail = await program.Http.GetAsync($"issues/{issueId}/attachments/{attachmentId}/thumbnail");
        Assert.Equal(HttpStatusCode.OK, thumbnail.StatusCode);
        // The thumbnail must be served as PNG.
        Assert.Equal("image/png", thumbnail.Content.Headers.ContentType!.MediaType);
    }
}
