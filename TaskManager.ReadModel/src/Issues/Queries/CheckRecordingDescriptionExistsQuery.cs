/*
 * Reports whether an issue has a non-blank description recording URL, reading only that URL from
 * the issue details view row with the given ID.
 */
using Microsoft.EntityFrameworkCore;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.ReadModel.Issues.Queries;

public class CheckRecordingDescriptionExistsQuery : IAsyncQuery<bool>
{
    private readonly string _issueId;

    public CheckRecordingDescriptionExistsQuery(string issueId)
    {
        _issueId = issueId;
    }

    public async Task<bool> ExecuteAsync(IMaterializedViewsReadContext readContext)
    {
        var descriptionRecordingUrl = await readContext.View<IssueDetailsView>()
            .Where(x => x.Id == _issueId)
            .Select(x => x.DescriptionRecordingUrl)
            .FirstOrDefaultAsync();

        // If no issue matches, FirstOrDefaultAsync yields null, so a missing issue reports false,
        // just like an empty or whitespace URL.
        return !string.IsNullOrWhiteSpace(descriptionRecordingUrl);
    }
}
