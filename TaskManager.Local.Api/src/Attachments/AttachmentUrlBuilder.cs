/*
 * Builds content URLs for attachment uploads under a fixed "local" scheme and "api" host. Each
 * upload intent gets a newly generated attachment id and a URL that embeds the issue id and that
 * attachment id.
 */
using TaskManager.Client.Api.Attachments;
using TaskManager.Common;
using static TaskManager.Common.EntityIdentifiers;
using TaskManager.Domain.Issues;

namespace TaskManager.Local.Api.Attachments;

public class AttachmentUrlBuilder : IBuildAttachmentUrl
{
    
    
    private const string Protocol = "local";
    private const string Host = "api";
    private readonly string _baseAddress;
    
    public AttachmentUrlBuilder()
    {
        var uriBuilder = new UriBuilder
        {
            Scheme = Protocol,
            Host = Host,
        };

        _baseAddress = uriBuilder.Uri.ToString().TrimEnd('/');
    }
    public AttachmentUploadIntentData BuildUploadIntentForIssue(Id<Issue> issueId, string fileName)
    {
        var attachmentId = Generator.Next().ToString();
        // The {issueId} placeholder uses Id<Issue>'s string form, and the api-version query value
        // is fixed in the URL.
        var attachmentUrl = $"{_baseAddress}/issues/{issueId}/attachments/{attachmentId}/content?api-version=14.0";

        return new AttachmentUploadIntentData(attachmentId, attachmentUrl);
    }
}
