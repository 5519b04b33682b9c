/*
 * Moves attachment files between local disk and a file storage service through the named client
 * FilesStorageClient. It uploads a file, downloads attachments, recordings and thumbnails to local
 * paths, and asks the service to copy one issue's attachments to another. Each call URL-encodes
 * the issue and owner ids into the query and sends through a PostAsync or GetAsync overload that
 * takes a profile. Status codes become exceptions or, for thumbnails, a silent return. The
 * attachment and recording downloads share one private DownloadAsync that makes the request and
 * writes the file.
 */
using System.Net;
using System.Text;
using TaskManager.Application;
using TaskManager.Application.Attachments;
using Newtonsoft.Json;
using TaskManager.Common.TimeTokens;
using TaskManager.Infrastructure.Http;
using TaskManager.Infrastructure.Net.Http;

namespace TaskManager.Infrastructure.Attachments;

public class AttachmentsService : IAttachmentsService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly UserProfile _scopeUser;

    public AttachmentsService(IHttpClientFactory httpClientFactory, UserProfile scopeUser)
    {
        _httpClientFactory = httpClientFactory;
        _scopeUser = scopeUser;
    }

    /// <summary>
    /// Blocks the calling thread until the upload finishes. The file is streamed as the raw body,
    /// and the success body is deserialized into AttachmentUploadResult. A missing sourcePath
    /// throws from File.OpenRead before any request is made.
    /// </summary>
    public AttachmentUploadResult Upload(long attachmentId, string issueCreatorId, string issueId, string sourcePath, CancellationToken cancellationToken = default)
    {
        using var reader = File.OpenRead(sourcePath);
        // HttpUtility.UrlEncode turns a space into + and & into %26, so an id such as a b&c is
        // sent as a+b%26c and cannot break the query.
        string issueIdEncoded = System.Web.HttpUtility.UrlEncode(issueId);
        string issueCreatorIdEncoded = System.Web.HttpUtility.UrlEncode(issueCreatorId);

        var uri = $"upload/attachment/{attachmentId}?issueId={issueIdEncoded}&issueOwnerId={issueCreatorIdEncoded}";
        using var httpClient = CreateHttpClient();
        using var content = new StreamContent(reader);

        // Waiting with .Result makes a failed or cancelled send surface as an AggregateException
        // that wraps the original exception.
        using var response = httpClient.PostAsync(uri, content, _scopeUser, cancellationToken).Result;
        if (!response.IsSuccessStatusCode)
        {
            // 401 and 403 become plain Exceptions with fixed messages; other failure codes throw
            // HttpRequestException from EnsureSuccessStatusCode.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new Exception("Unauthorized exception while uploading file");
            }
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new Exception("Forbidden exception while uploading file");
            }
            response.EnsureSuccessStatusCode();
        }
        return JsonConvert.DeserializeObject<AttachmentUploadResult>(response.Content.ReadAsStringAsync().Result);
    }

    public async Task DownloadAsync(long attachmentId, string issueCreatorId, string issueId, string destinationPath, CancellationToken cancellationToken = default)
    {
        string issueIdEncoded = System.Web.HttpUtility.UrlEncode(issueId);
        string issueCreatorIdEncoded = System.Web.HttpUtility.UrlEncode(issueCreatorId);

        var uri = $"download/attachment/{attachmentId}?issueId={issueIdEncoded}&issueOwnerId={issueCreatorIdEncoded}";
        await DownloadAsync(uri, destinationPath, cancellationToken);
    }

    public async Task DownloadRecordingAsync(long recordingId, string issueCreatorId, string issueId, string destinationPath, CancellationToken cancellationToken = default)
    {
        string issueIdEncoded = System.Web.HttpUtility.UrlEncode(issueId);
        string issueCreatorIdEncoded = System.Web.HttpUtility.UrlEncode(issueCreatorId);

        var uri = $"issues/recordings/{recordingId}?issueId={issueIdEncoded}&issueOwnerId={issueCreatorIdEncoded}";
        await DownloadAsync(uri, destinationPath, cancellationToken);
    }

    /// <summary>
    /// Overload for a temporary recording link: the token's ValidTo.Ticks and Value are appended as
    /// tm and tk without URL encoding.
    /// </summary>
    public async Task DownloadRecordingAsync(long recordingId, string issueCreatorId, string issueId, TimeToken token, string destinationPath, CancellationToken cancellationToken = default)
    {
        string issueIdEncoded = System.Web.HttpUtility.UrlEncode(issueId);
        string issueCreatorIdEncoded = System.Web.HttpUtility.UrlEncode(issueCreatorId);

        var uri = $"issues/recordings/temp/{recordingId}?issueId={issueIdEncoded}&issueOwnerId={issueCreatorIdEncoded}&tm={token.ValidTo.Ticks}&tk={token.Value}";
        await DownloadAsync(uri, destinationPath, cancellationToken);
    }

    /// <summary>
    /// Any non-success status throws before the disk is touched, so a failed download writes no new
    /// file. The target directory is created if it is absent, and File.Create truncates any
    /// existing file at destinationPath before the body is copied in.
    /// </summary>
    private async Task DownloadAsync(string uri, string destinationPath, CancellationToken cancellationToken)
    {
        using var httpClient = CreateHttpClient();

        using var response = await httpClient.GetAsync(uri, _scopeUser, cancellationToken);
        response.EnsureSuccessStatusCode();

        var path = Path.GetDirectoryName(destinationPath);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path!);
        }

        using var fs = File.Create(destinationPath);
        var responseStream = await response.Content.ReadAsStreamAsync(cancellationToken);
        await responseStream.CopyToAsync(fs, cancellationToken);
    }

    /// <summary>
    /// Unlike the other downloads, a failed request returns quietly without writing anything.
    /// Callers learn of the failure only from the file's absence, and a file already at
    /// destinationPath stays as it was.
    /// </summary>
    public async Task DownloadThumbnailAsync(long attachmentId, string issueCreatorId, string issueId, string size, string destinationPath, CancellationToken cancellationToken = default)
    {
        string issueIdEncoded = System.Web.HttpUtility.UrlEncode(issueId);
        string issueCreatorIdEncoded = System.Web.HttpUtility.UrlEncode(issueCreatorId);

#pragma warning disable SA1114 // Parameter list should follow declaration

        // For attachmentId 7 and size s the result is
        // download/thumbnail/7?issueId=…&issueOwnerId=…&size=s, with size encoded the same way as
        // the ids.
        var uri = new StringBuilder().Append("download/thumbnail/").Append(attachmentId)
            .Append("?issueId=").Append(issueIdEncoded)
            .Append("&issueOwnerId=").Append(issueCreatorIdEncoded)
            .Append("&size=").Append(System.Web.HttpUtility.UrlEncode(size)).ToString();

#pragma warning restore SA1114 // Parameter list should follow declaration

        using var httpClient = CreateHttpClient();
        using var response = await httpClient.GetAsync(uri, _scopeUser);

        if (!response.IsSuccessStatusCode)
        {
            return;
        }

        var path = Path.GetDirectoryName(destinationPath);
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path!);
        }

        using var fs = File.Create(destinationPath);
        using var responseStream = await response.Content.ReadAsStreamAsync();
        await responseStream.CopyToAsync(fs);
    }

    /// <summary>
    /// Asks the service to copy the source issue's attachments onto the new issue. The source ids
    /// travel in the query, and the new ids plus attachmentsMap travel in the JSON body. It
    /// authenticates with the given userProfile rather than the scoped one.
    /// </summary>
    public async Task DuplicateAttachments(UserProfile userProfile, IAttachmentsService.IssueData sourceIssue, IAttachmentsService.IssueData newIssue, Dictionary<string, string> attachmentsMap, CancellationToken cancellationToken)
    {
        string issueIdEncoded = System.Web.HttpUtility.UrlEncode(sourceIssue.Id.Value);
        string issueCreatorIdEncoded = System.Web.HttpUtility.UrlEncode((string)sourceIssue.OwnerId);

        var uri = $"clone/attachments?issueId={issueIdEncoded}&issueOwnerId={issueCreatorIdEncoded}";

        var postContent = new
        {
            IssueId = newIssue.Id.Value,
            IssueOwnerId = newIssue.OwnerId.Value,
            AttachmentsMap = attachmentsMap
        };

        using var httpClient = _httpClientFactory.CreateClient("FilesStorageClient");
        using var response = await httpClient.PostAsync(uri, new JsonContent(postContent), userProfile, cancellationToken);

        if (!response.IsSuccessStatusCode)
        {
            // Only 401 and 403 get their own messages; every other failure falls through to
            // EnsureSuccessStatusCode.
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    throw new Exception("Unauthorized exception while copying file");
                case HttpStatusCode.Forbidden:
                    throw new Exception("Forbidden exception while copying file");
            }

            response.EnsureSuccessStatusCode();
        }
    }

    /// <summary>
    /// Each call gets its own client for the name FilesStorageClient and disposes it when the
    /// request is done.
    /// </summary>
    private HttpClient CreateHttpClient()
    {
        return _httpClientFactory.CreateClient("FilesStorageClient");
    }
}
