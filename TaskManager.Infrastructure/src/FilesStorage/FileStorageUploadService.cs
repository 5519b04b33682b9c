/*
 * Uploads a file or a recording to the files storage service through the named HTTP client and
 * turns its JSON reply into a result. Both methods build a relative URL from the attachment id,
 * with issue and issue-owner ids in the query. Each posts the stream with the user profile, turns
 * any non-success status into an exception, and reads one or two properties from the response
 * body. For attachments, the thumbnail URL is built locally by the injected generator rather than
 * returned by the server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.Logging;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.TimeTokens;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.Net.Http;
using TaskManager.ReadModel.Issues;

namespace TaskManager.Infrastructure.FilesStorage;

public partial class FileStorageUploadService : IUploadFileToStorage
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ICreateAttachmentThumbnailUrl _thumbnailUrlGenerator;
    private readonly ILogger _log;

    public FileStorageUploadService(ILoggerFactory loggerFactory, IHttpClientFactory httpClientFactory,
        ICreateAttachmentThumbnailUrl thumbnailUrlGenerator)
    {
        _httpClientFactory = httpClientFactory;
        _thumbnailUrlGenerator = thumbnailUrlGenerator;
        // The category is the bare class name rather than the namespace-qualified type name.
        _log = loggerFactory.CreateLogger(nameof(FileStorageUploadService));
    }

    /// <summary>
    /// Posts to upload/recording and returns the server's token paired with its timestamp.
    /// </summary>
    public async Task<RecordingUploadResult> UploadRecording(UserProfile userProfile, Id<User> issueCreatorId, string attachmentId, Id<Issue> issueId, Stream fileStream, CancellationToken cancellationToken)
    {
        Log.StartingRecordingUpload(_log, attachmentId, userProfile.UserId, issueId);
        
        // Spaces become '+' and reserved characters are escaped, so an id like "a b/c" goes out as
        // "a+b%2fc".
        var escapedIssueId = HttpUtility.UrlEncode(issueId.Value);
        var escapedOwnerId = HttpUtility.UrlEncode((string)issueCreatorId);
        var url = $"upload/recording/{attachmentId}?issueId={escapedIssueId}&issueOwnerId={escapedOwnerId}";
        
        // The relative URL resolves against the base address and timeout set when
        // FilesStorageClient registered this named client.
        using var httpClient = _httpClientFactory.CreateClient(FilesStorageClient.NAME);
        using var fileStreamContent = new StreamContent(fileStream);
        
        // This PostAsync is the overload that takes the user profile, imported from the Net.Http
        // namespace, not HttpClient's own method.
        using var response = await httpClient.PostAsync(url, fileStreamContent, userProfile, cancellationToken);
        
        if (response.IsSuccessStatusCode is false)
        {
            // 401 and 403 get plain exceptions naming the cause; any other failure status reaches
            // EnsureSuccessStatusCode, which throws HttpRequestException, so the parsing below
            // runs only on success.
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    throw new Exception("Unauthorized exception while uploading file");
                case HttpStatusCode.Forbidden:
                    throw new Exception("Forbidden exception while uploading file");
                default:
                    response.EnsureSuccessStatusCode();
                    break;
            }
        }
        
        await using var responseContentStream = await response.Content.ReadAsStreamAsync(cancellationToken);
        using var responseDoc = await JsonDocument.ParseAsync(responseContentStream, new JsonDocumentOptions(), cancellationToken);
        // The number is read as DateTime ticks (100-nanosecond units since year 1, unspecified
        // kind), so 10000000 maps to one second past DateTime.MinValue; a missing or non-numeric
        // property throws.
        var timestamp = new DateTime(responseDoc.RootElement.GetProperty("timestamp").GetInt64());
        var token = responseDoc.RootElement.GetProperty("token").GetString();
        
        Log.UploadRecordingFinished(_log, attachmentId, userProfile.UserId, issueId);
        return new (new TimeToken(token, timestamp));
    }

    /// <summary>
    /// Same request and error handling as UploadRecording, but against upload/attachment, and it
    /// returns thumbnail information instead of a token.
    /// </summary>
    public async Task<UploadResult> Upload(UserProfile userProfile, Id<User> issueCreatorId, string attachmentId, Id<Issue> issueId, Stream fileStream, CancellationToken cancellationToken)
    {
        Log.StartingUpload(_log, attachmentId, userProfile.UserId, issueId);
        
        var escapedIssueId = HttpUtility.UrlEncode(issueId.Value);
        var escapedOwnerId = HttpUtility.UrlEncode((string)issueCreatorId);
        var url = $"upload/attachment/{attachmentId}?issueId={escapedIssueId}&issueOwnerId={escapedOwnerId}";
        
        using var httpClient = _httpClientFactory.CreateClient(FilesStorageClient.NAME);
        using var fileStreamContent = new StreamContent(fileStream);
        
        using var response = await httpClient.PostAsync(url, fileStreamContent, userProfile, cancellationToken);
        
        if (response.IsSuccessStatusCode is false)
        {
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    throw new Exception("Unauthorized exception while uploading file");
                case HttpStatusCode.Forbidden:
                    throw new Exception("Forbidden exception while uploading file");
                default:
                    response.EnsureSuccessStatusCode();
                    break;
            }
        }
        
        await using var responseContentStream = await response.Content.ReadAsStreamAsync(cancellationToken);
        using var responseDoc = await JsonDocument.ParseAsync(responseContentStream, new JsonDocumentOptions(), cancellationToken);
        // Throws if the reply lacks a boolean thumbnailAvailable property.
        var thumbnailAvailable = responseDoc.RootElement.GetProperty("thumbnailAvailable").GetBoolean();
        string thumbnailUrl = null;
        
        // Without a thumbnail the URL stays null, and the result carries that null alongside
        // false.
        if (thumbnailAvailable)
        {
            thumbnailUrl = _thumbnailUrlGenerator.CreateThumbnailUrl(attachmentId, (string)issueCreatorId, (string)issueId);
        }
        
        Log.UploadFinished(_log, attachmentId, userProfile.UserId, issueId, thumbnailUrl, thumbnailAvailable);
        return new UploadResult(thumbnailAvailable, thumbnailUrl);
    }

    private partial class Log
    {
        /// <summary>
        /// Source-generated debug-level logging; the numbers are event ids, one per message.
        /// </summary>
        [LoggerMessage(0, LogLevel.Debug, "Starting upload: attachmentId: {AttachmentId}, userId: {UserId}, issueId: {IssueId}")]
        public static partial void StartingUpload(ILogger logger, string attachmentId, Id<User> userId, Id<Issue> issueId);

        [LoggerMessage(1, LogLevel.Debug, "Upload finished: attachmentId: {AttachmentId}, userId: {UserId}, issueId: {IssueId}, thumbnailUrl: {ThumbnailUrl}, thumbnailAvailable: {ThumbnailAvailable}")]
        public static partial void UploadFinished(ILogger logger, string attachmentId, Id<User> userId, Id<Issue> issueId, string thumbnailUrl, bool thumbnailAvailable);
        
        [LoggerMessage(2, LogLevel.Debug, "Starting recording upload: attachmentId: {AttachmentId}, userId: {UserId}, issueId: {IssueId}")]
        public static partial void StartingRecordingUpload(ILogger logger, string attachmentId, Id<User> userId, Id<Issue> issueId);
        
        [LoggerMessage(3, LogLevel.Debug, "Upload recording finished: attachmentId: {AttachmentId}, userId: {UserId}, issueId: {IssueId}")]
        public static partial void UploadRecordingFinished(ILogger logger, string attachmentId, Id<User> userId, Id<Issue> issueId);
    }
}
