/*
 * Loads one issue's data for a user by running IssuesDataQuery with a one-element ID array. It
 * passes on the same read context and thumbnail URL generator, then returns the first result, or
 * null if nothing comes back.
 */
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Contract;

namespace TaskManager.ReadModel.Issues.Queries;

/// <summary>
/// New version of model that uses per-use case simple query definitions
/// </summary>
public class IssueDataQuery : IAsyncQuery<IssueDataWithListsAssignations?>
{
    private readonly string _userId;
    private readonly string _issueId;

    public IssueDataQuery(string userId, string issueId)
    {
        _userId = userId;
        _issueId = issueId;
    }

    public async Task<IssueDataWithListsAssignations?> ExecuteAsync(
        IMaterializedViewsReadContext readContext,
        ICreateAttachmentThumbnailUrl attachmentThumbnailsUrlGenerator
    )
    {
        // The user ID and issue ID pass through unchanged, so this result is whatever the batch
        // query gives for that single ID.
        var issueReadResult = await new IssuesDataQuery(_userId, [_issueId]).ExecuteAsync(
            readContext,
            attachmentThumbnailsUrlGenerator
        );
        return issueReadResult.FirstOrDefault();
    }
}
