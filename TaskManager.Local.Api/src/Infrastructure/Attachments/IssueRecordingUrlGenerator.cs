/*
 * Builds recording addresses on the local scheme with host api for three cases: a recording on a
 * comment, a recording in an issue description, and a temporary description link that carries a
 * time token in its query. Each method fills a fixed path template and returns the absolute URI
 * text.
 */
using System;
using Microsoft.AspNetCore.Http;
using TaskManager.Common.TimeTokens;
using TaskManager.ReadModel.Issues;

namespace TaskManager.Local.Api.Infrastructure.Attachments;

public class IssueRecordingUrlGenerator : ICreateIssueRecordingUrl
{
	private const string _commentRecordingUrlPathFormat = "/issues/{0}/comments/{1}/recordings/{2}";
	private const string _descriptionRecordingUrlPathFormat = "/issues/{0}/description/recordings/{1}";
	private const string _descriptionRecordingTemporaryUrlPathFormat = "/issues/{0}/description/recordings/temp/{1}";
	private const string _descriptionRecordingTemporaryUrlQueryFormat = "tm={0}&tk={1}";

	public string CreateCommentRecordingUrl(string attachmentId, string commentId, string issueCreatorId, string issueId)
	{
		// Fills issue, comment, attachment in that order, which differs from the parameter order.
		var path = string.Format(_commentRecordingUrlPathFormat, issueId, commentId, attachmentId);
		var uri = new UriBuilder
		{
			Scheme = "local",
			Host = "api",
			Path = path,
		};

		return uri.Uri.ToString();
	}

	public string CreateDescriptionRecordingUrl(string attachmentId, string issueCreatorId, string issueId)
	{
		// Issue id first, then attachment id.
		var path = string.Format(_descriptionRecordingUrlPathFormat, issueId, attachmentId);
		var uri = new UriBuilder
		{
			Scheme = "local",
			Host = "api",
			Path = path,
		};

		return uri.Uri.ToString();
	}

	public string CreateDescriptionRecordingTemporaryUrl(string attachmentId, string issueCreatorId, string issueId, TimeToken token)
	{
		var path = string.Format(_descriptionRecordingTemporaryUrlPathFormat, issueId, attachmentId);
		// tm holds ValidTo as DateTime ticks, counted in 100-nanosecond units, and tk holds the
		// token value.
		var query = string.Format(_descriptionRecordingTemporaryUrlQueryFormat, token.ValidTo.Ticks.ToString(), token.Value);

		var uri = new UriBuilder
		{
			Scheme = "local",
			Host = "api",
			Path = path,
			Query = query,
		};

		return uri.Uri.ToString();
	}
}
