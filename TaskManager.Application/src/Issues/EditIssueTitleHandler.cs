/*
 * Handles a title edit: it loads the issue and the editor's collaborator record, captures the
 * current title, then asks the issue to set the new one. A change is detected through the issue's
 * pending mutating events rather than a return value. Only then are the issue and an activity
 * entry with the old and new titles saved. Project issue data is synchronized in every case, even
 * when the title did not change.
 */
using System.Linq;
using JetBrains.Annotations;
using TaskManager.Application.Collaborators;
using TaskManager.Application.IssueActivities;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Collaborators;
using TaskManager.Domain.IssueActivities;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Issues;

public class EditIssueTitleHandler : IHandleCommand<EditIssueTitle>
{
    private readonly IIssuesRepository _issuesRepository;
    private readonly ICollaboratorsRepository _collaboratorsRepository;
    private readonly IIssueActivityStreamRepository _activityStreams;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;

    public EditIssueTitleHandler(IIssuesRepository issuesRepository,
        ICollaboratorsRepository collaboratorsRepository,
        IIssueActivityStreamRepository activityStreams, 
        [NotNull] ISynchronizeProjectIssueData projectIssueDataService)
    {
        _issuesRepository = issuesRepository;
        _collaboratorsRepository = collaboratorsRepository;
        _activityStreams = activityStreams;
        _projectIssueDataService = projectIssueDataService;
    }

    public void Handle(EditIssueTitle command)
    {
        var issue = _issuesRepository.GetById(command.Id);

        var editor = _collaboratorsRepository.GetByUserId(command.EditorId);
        Assert.ArgumentNotNull<ArgumentRequired>(editor, nameof(editor));

        // Captured before SetTitle so the activity entry can record both the previous and the new
        // title.
        var oldTitle = issue.Title;

        issue.SetTitle(editor, command.Title);

        if (issue.MutatingEvents.Any())
        {
            _issuesRepository.Save(issue, command);
            var activityStream = _activityStreams.GetForIssue(command.Id);
            activityStream.AddTitleChanged(editor.UserId, oldTitle, issue.Title);
            _activityStreams.Save(activityStream, command);
        }
        _projectIssueDataService.Synchronize(issue, command);
    }
}
