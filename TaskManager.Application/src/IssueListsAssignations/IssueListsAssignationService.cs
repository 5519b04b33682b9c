/*
 * Keeps one user's list placement of an issue in step with issue events. Each public event method
 * funnels into UpdateListAssignation, passing either the lifecycle stage the caller already knows
 * or a stage resolved through the lifecycle provider for the profile user. UpdateListAssignation
 * loads or provides the user's lists assignation and lets it recompute lists from the user's
 * management mode, the issue, the stage and any pending assignee invitation. It then strips
 * explicit ordering from lists the issue left and saves the assignation only if it produced
 * events. All lookups use the injected profile's user id, while editorId only flows through to the
 * assignation as the acting user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaskManager.Application.Collaborators;
using TaskManager.Application.Issues;
using TaskManager.Application.IssueLifecycles;
using TaskManager.Application.IssuesManagementModes;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Issues.Providers;
using TaskManager.Domain.IssueLifecycles;
using TaskManager.Domain.IssueListsAssignations;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.IssueListsAssignations;

 public class IssueListsAssignationService
{
   /// <summary>
   /// The profile owner whose lists are maintained; every repository lookup and lifecycle
   /// resolution in this class uses its UserId rather than the editor id.
   /// </summary>
   private readonly UserProfile _user;
   private readonly IIssueListsAssignationRepository _issuesListsAssignations;
   /// <summary>
   /// Fallback that supplies an assignation when the repository has none for this user and issue.
   /// </summary>
   private readonly IProvideIssueListsAssignation _issueListsAssignationProvider;
   /// <summary>
   /// Read only when the issue has a pending assignee invitation, so that invitation can be handed
   /// to the assignation.
   /// </summary>
   private readonly IIssueAssigneeInvitationRepository _issueAssigneeInvitations;
   private readonly IIssuesManagementModesRepository _modes;
   /// <summary>
   /// Supplies the stage for the event methods whose callers don't pass one.
   /// </summary>
   private readonly IProvideIssueLifecycle _issueLifecycleProvider;
   /// <summary>
   /// Per-collaborator named lists whose explicit issue order is cleared when the issue leaves a
   /// list.
   /// </summary>
   private readonly IIssuesListRepository _issuesList;
   private readonly ICollaboratorsRepository _collaborators;

   public IssueListsAssignationService(UserProfile user,
      IIssueListsAssignationRepository issuesListsAssignations,
      IProvideIssueListsAssignation issueListsAssignationProvider,
      IIssueAssigneeInvitationRepository issueAssigneeInvitations,
      IIssuesManagementModesRepository modes,
      IProvideIssueLifecycle issueLifecycleProvider,
      IIssuesListRepository issuesList,
      ICollaboratorsRepository collaborators)
   {
      _user = user;
      _issuesListsAssignations = issuesListsAssignations;
      _issueListsAssignationProvider = issueListsAssignationProvider;
      _issueAssigneeInvitations = issueAssigneeInvitations;
      _modes = modes;
      _issueLifecycleProvider = issueLifecycleProvider;
      _issuesList = issuesList;
      _collaborators = collaborators;
   }

   /// <summary>
   /// Takes the stage from the lifecycle the caller already holds instead of resolving it again.
   /// </summary>
   public void IssueCreated(Id<User> editorId, IIssue issue, IIssueLifecycle issueLifecycle, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, issueLifecycle.Stage, now, command);
   }
   public void IssueDelegated(Id<User> editorId, IIssue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }
   /// <summary>
   /// The stage is resolved for the profile user through the lifecycle provider, with the issue
   /// itself serving as lock info.
   /// </summary>
   public void RequesterUserRemoved(Id<User> editorId, Issue issue, DateTime now, ICommand command)
   {
      var issueLifecycle = _issueLifecycleProvider.ProvideFor(_user.UserId, issue.Id, issue);
      UpdateListAssignation(editorId, issue, issueLifecycle.Stage, now, command);
   }
   /// <summary>
   /// This overload takes no stage: it resolves one through the lifecycle provider and forwards to
   /// the overload that takes a stage.
   /// </summary>
   public void IssueAccepted(Id<User> editorId, Issue issue, DateTime now, ICommand command)
   {
      var issueLifecycle = _issueLifecycleProvider.ProvideFor(_user.UserId, issue.Id, issue);
      IssueAccepted(editorId, issue, issueLifecycle.Stage, now, command);
   }
   public void IssueAccepted(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }

   /// <summary>
   /// Like the other stage-taking event methods below, this one only forwards; the event name is
   /// never passed on, so every event leads to the same full recalculation.
   /// </summary>
   public void ActivatedAfterDelay(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }

   public void UserSetAsRequester(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }

   public void IssueCycleCompleted(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }

   public void AssigneeDismissed(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }

   public void IssueRejected(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }

   public void CycleChanged(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }

   public void LifecycleStageMoved(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }
   public void MovedToToday(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }
   public void MovedToTomorrow(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }
   public void MovedToSoon(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }
   public void MovedToAnytime(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }
   public void CycleRemoved(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }
   public void DueDateRemoved(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }

   public void IssueReopened(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }
   public void IssueResolved(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }
   public void DelegationReverted(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }

   public void DelayDateSet(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }
   public void DueDateSet(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }

   public void InfiniteDelaySet(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }
   public void ReviewWithdrawn(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }

   public void WorkgroupDetached(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }
   public void StateChanged(Id<User> editorId, Issue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }

   /// <summary>
   /// IssueLocked and IssueUnlocked accept the IIssue interface rather than Issue, and the
   /// recalculation treats them the same as the other events.
   /// </summary>
   public void IssueLocked(Id<User> editorId, IIssue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }
   public void IssueUnlocked(Id<User> editorId, IIssue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }

   /// <summary>
   /// Project attach, detach and move, deletion and explicit recalculation all resolve the stage
   /// through the provider before recalculating.
   /// </summary>
   public void IssueAttachedToProject(Id<User> editorId, IIssue issue, DateTime now, ICommand command)
   {
      var issueLifecycle = _issueLifecycleProvider.ProvideFor(_user.UserId, issue.Id, issue);
      UpdateListAssignation(editorId, issue, issueLifecycle.Stage, now, command);
   }
   public void IssueDetachedFromProject(Id<User> editorId, IIssue issue, DateTime now, ICommand command)
   {
      var issueLifecycle = _issueLifecycleProvider.ProvideFor(_user.UserId, issue.Id, issue);
      UpdateListAssignation(editorId, issue, issueLifecycle.Stage, now, command);
   }
   public void MovedBetweenProjects(Id<User> editorId, IIssue issue, DateTime now, ICommand command)
   {
      var issueLifecycle = _issueLifecycleProvider.ProvideFor(_user.UserId, issue.Id, issue);
      UpdateListAssignation(editorId, issue, issueLifecycle.Stage, now, command);
   }

   /// <summary>
   /// Deletion does not remove the assignation here; it only recalculates lists for the deleted
   /// issue, as any other event does.
   /// </summary>
   public void IssueDeleted(Id<User> editorId, IIssue issue, DateTime now, ICommand command)
   {
      var issueLifecycle = _issueLifecycleProvider.ProvideFor(_user.UserId, issue.Id, issue);
      UpdateListAssignation(editorId, issue, issueLifecycle.Stage, now, command);
   }
   public void DelayRemoved(Id<User> editorId, IIssue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }

   public void HelpRequested(Id<User> editorId, IIssue issue, IssueLifecycleStage stage, DateTime now, ICommand command)
   {
      UpdateListAssignation(editorId, issue, stage, now, command);
   }
   /// <summary>
   /// Entry point for the recalculate command handler, which passes the command's owner user id as
   /// editorId.
   /// </summary>
   public void RecalculateListAssignation(Id<User> editorId, IIssue issue, DateTime now, ICommand command)
   {
      var issueLifecycle = _issueLifecycleProvider.ProvideFor(_user.UserId, issue.Id, issue);
      UpdateListAssignation(editorId, issue, issueLifecycle.Stage, now, command);
   }

   /// <summary>
   /// Recalculates and persists the list placement. Example: if the assignation moves the issue
   /// from lists Today and Soon to Soon only, Today is the removed list, so its explicit order for
   /// the issue is cleared before the assignation is saved.
   /// </summary>
   private void UpdateListAssignation(Id<User> editorId, IIssue issue, IssueLifecycleStage currentStage, DateTime now, ICommand command)
   {
      // Gets the stored assignation, falling back to the provider when the repository returns
      // null.
      var listAssignation = GetIssueListsAssignation(issue);

      var managementMode = _modes.GetByUserId(_user.UserId);
      // The pending invitation is fetched only when the issue carries an invitation id; otherwise
      // null is passed and the assignation works without one.
      var changes = listAssignation.TryUpdateListsAssignation(editorId, managementMode.CurrentManagementMode,
         issue, currentStage,
         issue.PendingAssigneeInvitationId.HasValue
            ? _issueAssigneeInvitations.GetById(issue.PendingAssigneeInvitationId.Value)
            : null, now);
      // On a null change set the method returns before touching list orders or saving anything.
      if (changes == null) return;

      // Order cleanup runs before the assignation is saved, and both saves use the same command.
      RemoveExplicitOrderFromRemovedList(command, issue.Id, changes.OldLists, changes.NewLists);
      TrySaveIssueListsAssignation(listAssignation, command);
   }

   private IssueListsAssignation GetIssueListsAssignation(IIssue issue)
   {
      var listAssignation = _issuesListsAssignations.GetForIssue(_user.UserId, issue.Id);
      if (listAssignation != null) return listAssignation;

      listAssignation = _issueListsAssignationProvider.ProvideFor(_user.UserId, issue);
      return listAssignation;
   }

   /// <summary>
   /// Skips the repository write when the assignation recorded no mutating events.
   /// </summary>
   private void TrySaveIssueListsAssignation(IssueListsAssignation listsAssignation, ICommand command)
   {
      if (listsAssignation.MutatingEvents.Any())
         _issuesListsAssignations.Save(listsAssignation, command);
   }

   /// <summary>
   /// Except yields the distinct names present in oldLists but absent from newLists; lists the
   /// issue stays in, or newly joins, are left alone.
   /// </summary>
   private void RemoveExplicitOrderFromRemovedList(ICommand command, Id<Issue> issueId, IEnumerable<string> oldLists, IEnumerable<string> newLists)
   {
      var removedLists = oldLists.Except(newLists).ToList();
      // Returns before the collaborator is loaded when the issue left no list.
      if (!removedLists.Any()) return;

      var collaborator = _collaborators.GetByUserId(_user.UserId);
      foreach (var listName in removedLists)
      {
         // Blank or whitespace names are skipped and never looked up.
         if (string.IsNullOrWhiteSpace(listName)) continue;

         var issuesList = _issuesList.GetByName(collaborator, listName);
         // A list is saved only when RemoveOrderForIssue returns true for this issue.
         if (!issuesList.RemoveOrderForIssue(collaborator, issueId)) continue;

         _issuesList.Save(issuesList, command);
      }
   }
}
