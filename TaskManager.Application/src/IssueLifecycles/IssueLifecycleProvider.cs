/*
 * Returns a user's lifecycle for an issue. It reuses the stored one when the repository has it,
 * and otherwise builds a new one from the user's current issue management mode, a generated id and
 * the issue's lock information.
 */
using TaskManager.Application.IssuesManagementModes;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.Users;

namespace TaskManager.Application.IssueLifecycles;

public class IssueLifecycleProvider : IProvideIssueLifecycle
{
   private readonly IGenerateIssueLifecycleId _idGenerator;
   private readonly IIssuesManagementModesRepository _modes;
   private readonly IIssueLifecyclesRepository _lifecycles;

   public IssueLifecycleProvider(IGenerateIssueLifecycleId idGenerator, IIssuesManagementModesRepository modes, IIssueLifecyclesRepository lifecycles)
   {
      _idGenerator = idGenerator;
      _modes = modes;
      _lifecycles = lifecycles;
   }

   public IssueLifecycle ProvideFor(Id<User> userId, Id<Issue> issueId, IProvideIssueLockInfo @lock)
   {
      // The lookup is keyed by both user and issue, so a lifecycle belongs to one user on one
      // issue.
      var issueLifecycle = _lifecycles.GetForIssue(userId, issueId);
      if (issueLifecycle != null) return issueLifecycle;

      var issueManagementMode = _modes.GetByUserId(userId);

      // The new lifecycle is only built and returned; this method does not save it.
      issueLifecycle = IssueLifecycle.Create(
         _idGenerator.GenerateForIssue(userId, issueId), issueId,
         userId, issueManagementMode, @lock);
      return issueLifecycle;
   }
}
