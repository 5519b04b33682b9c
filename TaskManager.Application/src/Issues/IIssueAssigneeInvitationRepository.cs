/*
 * Adds listing all assignee invitations to the event-sourced repository for
 * IssueAssigneeInvitation.
 */
using TaskManager.Common;
using TaskManager.Domain.Issues.AssigneeInvitations;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using System.Collections.Generic;
namespace TaskManager.Application.Issues;
public interface IIssueAssigneeInvitationRepository
  : IEventSourcedEntityRepository<IssueAssigneeInvitation>
{
  IEnumerable<IssueAssigneeInvitation> GetAll();
}
