/*
 * Builds the thumbnail address for an attachment on the local scheme with host api, putting the
 * issue id and then the attachment id into a fixed path template.
 */
using System;
using Microsoft.AspNetCore.Http;
using TaskManager.ReadModel.Issues;

namespace TaskManager.Local.Api.Infrastructure.Attachments;

public class AttachmentThumbnailUrlGenerator() : ICreateAttachmentThumbnailUrl
{
	private readonly string _urlPathFormat = "/issues/{0}/attachments/{1}/thumbnail";

	public string CreateThumbnailUrl(string attachmentId, string issueCreatorId, string issueId)
	{
		var path = string.Format(_urlPathFormat, issueId, attachmentId);

		var uri = new UriBuilder
		{
			Scheme = "local",
			Host = "api",
			Path = path,
		};

		return uri.Uri.ToString();
	}
}
