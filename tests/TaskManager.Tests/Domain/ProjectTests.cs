/*
 * Checks where Project places an issue attached under a parent, reading the sort orders from the
 * IssueAttachedToProjectV3 events it records.
 */
using System.Linq;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Projects;
using TaskManager.Domain.Projects.Events;
using TaskManager.Domain.Users;
using Xunit;
using Assert = Xunit.Assert;

namespace TaskManager.Tests.Domain;

public class ProjectTests
{
    private static readonly Id<User> OwnerId = new("owner");

    private static ProjectIssueData Data(string id) => new()
    {
        Id = new Id<Issue>(id), Title = id, RequesterId = OwnerId, AssigneeId = OwnerId, State = ProjectIssueState.Open
    };

    [Fact]
    public void IssueAttachedUnderAParent_IsPlacedAfterThatParentsChildren()
    {
        var project = new Project(new Id<Project>("p1"), OwnerId, Data("root"));
        project.AttachIssue(OwnerId, Data("a"));
        project.AttachIssue(OwnerId, Data("b"));

        project.AttachIssue(OwnerId, Data("a1"), new Id<Issue>("a"));

        var attached = project.MutatingEvents.OfType<IssueAttachedToProjectV3>().ToList();
        // a and b take top-level orders 0 and 1; a1 is the first child of a, so after a's zero
        // children it gets 0 and carries a as its parent.
        Assert.Equal([0, 1, 0], attached.Select(x => x.SortOrder));
        Assert.Equal(new Id<Issue>("a"), attached.Last().ParentIssueId);
    }
}
