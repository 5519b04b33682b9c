/*
 * Answers workgroup membership questions from read-model views: whether a member is tied to any
 * live issue, and which issue ids they are assigned to, requested, were invited to accept or sent
 * invitations for. Each method opens its own read context, runs one query and materializes the
 * result before the context is disposed. Only HasMemberRelatedIssues excludes deleted issues.
 */
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using TaskManager.ReadModel;
using TaskManager.ReadModel.Issues.Views;
using TaskManager.Application.Workgroups;
using TaskManager.Common;
using System.Collections.Generic;
using System.Linq;

namespace TaskManager.Infrastructure.Issues
{
  public class WorkgroupIssuesSelector : IWorkgroupIssuesSelector
  {
    private readonly ICreateMaterializedViewsReadContext _contextFactory;

    public WorkgroupIssuesSelector(ICreateMaterializedViewsReadContext contextFactory)
    {
      _contextFactory = contextFactory;
    }

    /// <summary>
    /// Left join, so issues without an invitation still count. SingleOrDefault yields null when no
    /// invitation matches. True as soon as one non-deleted issue in the workgroup has the member as
    /// assignee, requester or designated acceptor.
    /// </summary>
    public bool HasMemberRelatedIssues(Id<User> memberId, Id<Workgroup> workgroupId)
    {
      using var ctx = _contextFactory.Create();
      var issues = ctx.View<IssueDetailsView>();
      var invitations = ctx.View<IssueAssigneeInvitationsView>();

      return issues.GroupJoin(
                      invitations,
                      i => i.AssigneeInvitationId,
                      inv => inv.Id,
                      (i, inv) => new { Issue = i, Invitation = inv.SingleOrDefault() })
                   .Any(x => x.Issue.IsDeleted == false &&
                             x.Issue.WorkgroupId == workgroupId.Value &&
                             (x.Issue.AssigneeId == memberId.Value ||
                              x.Issue.RequesterId == memberId.Value ||
                              (x.Invitation != null &&
                               x.Invitation.DesignatedAcceptorId == memberId.Value)));
    }

    /// <summary>
    /// Excludes issues the member also requested: a self-assigned, self-requested issue appears
    /// only in SelectIssuesRequestedByMember.
    /// </summary>
    public IReadOnlyCollection<Id<Issue>> SelectIssuesAssignedToMember(Id<User> memberId, Id<Workgroup> workgroupId)
    {
      using var ctx = _contextFactory.Create();
      // ToList runs the query while the context is still open.
      return ctx.View<IssueDetailsView>().Where(x => x.WorkgroupId == workgroupId.Value &&
                                                     x.AssigneeId == memberId.Value &&
                                                     x.RequesterId != memberId.Value)
                                         .Select(x => new Id<Issue>(x.Id))
                                         .ToList();
    }

    /// <summary>
    /// Matches on requester alone, whoever the assignee is. Deleted issues are included.
    /// </summary>
    public IReadOnlyCollection<Id<Issue>> SelectIssuesRequestedByMember(Id<User> memberId, Id<Workgroup> workgroupId)
    {
      using var ctx = _contextFactory.Create();
      return ctx.View<IssueDetailsView>().Where(x => x.WorkgroupId == workgroupId.Value &&
                                                     x.RequesterId == memberId.Value)
                                         .Select(x => new Id<Issue>(x.Id))
                                         .ToList();
    }
    /// <summary>
    /// Issues of the workgroup whose attached assignee invitation names the member as designated
    /// acceptor.
    /// </summary>
    public IReadOnlyCollection<Id<Issue>> SelectIssuesWhereMemberIsDesignatedAcceptor(Id<User> memberId, Id<Workgroup> workgroupId)
    {
      using var ctx = _contextFactory.Create();
      // The inner join drops issues without a matching invitation.
      return ctx.View<IssueDetailsView>()
                .Join(ctx.View<IssueAssigneeInvitationsView>(),
                      i => i.AssigneeInvitationId,
                      inv => inv.Id,
                      (i, inv) => new { Issue = i, Invitation = inv })
                .Where(x => x.Issue.WorkgroupId == workgroupId.Value &&
                            x.Invitation.DesignatedAcceptorId == memberId.Value)
                .Select(x => new Id<Issue>(x.Issue.Id))
                .ToList();
    }

    /// <summary>
    /// Issues of the workgroup whose attached assignee invitation was sent by the member.
    /// </summary>
    public IReadOnlyCollection<Id<Issue>> SelectIssuesWhereMemberIsInviter(Id<User> memberId, Id<Workgroup> workgroupId)
    {
      using var ctx = _contextFactory.Create();
      // Same inner join as the designated-acceptor query, but filtered on the invitation's
      // requester.
      return ctx.View<IssueDetailsView>()
                .Join(ctx.View<IssueAssigneeInvitationsView>(),
                      i => i.AssigneeInvitationId,
                      inv => inv.Id,
                      (i, inv) => new { Issue = i, Invitation = inv })
                .Where(x => x.Issue.WorkgroupId == workgroupId.Value &&
                            x.Invitation.RequesterId == memberId.Value)
                .Select(x => new Id<Issue>(x.Issue.Id))
                .ToList();
    }

    /// <summary>
    /// Every issue in the workgroup, deleted ones included.
    /// </summary>
    public IReadOnlyCollection<Id<Issue>> SelectAllIssues(Id<Workgroup> workgroupId)
    {
      using var ctx = _contextFactory.Create();
      return ctx.View<IssueDetailsView>().Where(x => x.WorkgroupId == workgroupId.Value)
                                         .Select(x => new Id<Issue>(x.Id))
                                         .ToList();
    }
  }
}
