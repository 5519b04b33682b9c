using System.Linq;
using TaskManager.Application.Issues;
using TaskManager.Application.Workgroups;
using TaskManager.Common;
using TaskManager.Domain.Issues;
using TaskManager.Domain.Users;
using TaskManager.Domain.Workgroups;
using Xunit;
using Assert = Xunit.Assert;

namespace TaskManager.Tests.Application;

public class IssueAndWorkgroupCommandsTests
{
    private readonly ApplicationHarness _app = new();

    private Issue CreateIssue(string id, string title)
    {
        _app.Send(new CreateIssue { Id = new Id<Issue>(id), CreatorId = ApplicationHarness.OwnerId, Title = title });
        return _app.Resolve<IIssuesRepository>().GetById(new Id<Issue>(id));
    }

    [Fact]
    public void Create_issue_stores_an_open_issue_of_the_creator()
    {
        var issue = CreateIssue("i1", "Buy milk");

        Assert.Equal("Buy milk", issue.Title.ToString());
        Assert.Equal(IssueState.Open, issue.State);
        Assert.Equal(ApplicationHarness.OwnerId, issue.RequesterId);
        Assert.Equal(ApplicationHarness.OwnerId, issue.AssigneeId);
    }
}
