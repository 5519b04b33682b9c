/*
 * Removes a watcher from an issue. The handler loads the issue, resolves the editor's
 * watchers-manager role for it, removes the watcher by user id, saves the issue, and then
 * synchronizes project issue data.
 */
using TaskManager.Application.Issues;
using TaskManager.Application.Projects;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueWatchers;

public class RemoveIssueWatcher : Command
{    
    public Id<Issue> IssueId { get; set; }
    
    public Id<User> EditorUserId { get; set; }
    public Id<User> WatcherUserId { get; set; }

    public RemoveIssueWatcher()
    {
    }
}

public class RemoveIssueWatcherHandler : IHandleCommand<RemoveIssueWatcher>
{
    private readonly IIssuesRepository _issues;
    private readonly IUserRolesRepository _roles;
    private readonly ISynchronizeProjectIssueData _projectIssueDataService;

    public RemoveIssueWatcherHandler(
        IIssuesRepository issues,
        IUserRolesRepository roles,
        ISynchronizeProjectIssueData projectIssueDataService)
    {
        this._issues = issues;
        this._roles = roles;
        this._projectIssueDataService = projectIssueDataService;
    }

    public void Handle(RemoveIssueWatcher command)
    {
        var issue = this._issues.GetById(command.IssueId);

        // The role is resolved before any change, so a failing lookup leaves the issue unsaved.
        var manager = this._roles.GetIssueWatchersManager(command.EditorUserId, command.IssueId);
        
        issue.RemoveWatcher(manager, command.WatcherUserId);

        // Unlike adding a watcher, this save is unconditional, even when RemoveWatcher recorded no
        // events.
        this._issues.Save(issue, command);

        // Runs after Save, so a save that throws also skips synchronization.
        this._projectIssueDataService.Synchronize(issue, command);        
    }    
}
