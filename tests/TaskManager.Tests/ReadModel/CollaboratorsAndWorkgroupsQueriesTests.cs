using Microsoft.Data.Sqlite;
using TaskManager.ReadModel.Collaborators;
using TaskManager.ReadModel.Collaborators.Views;
using TaskManager.ReadModel.Workgroups;
using TaskManager.ReadModel.Workgroups.Views;
using Xunit;
using ReadContext = TaskManager.Tests.ReadModel.IssuesGroupedByListQueryTests.ReadContext;

namespace TaskManager.Tests.ReadModel;

public class CollaboratorsAndWorkgroupsQueriesTests
{
    [Fact]
    public async Task Collaborator_is_found_by_display_name_only_while_not_removed()
    {
        using var connection = Open(out var context);
        context.AddRange(
            Collaborator("c2", "u2", "Sam Lee", isRemoved: false),
            Collaborator("c3", "u3", "Old Pal", isRemoved: true));
        context.SaveChanges();

        var found = await new CollaboratorByDisplayNameQuery("sam LEE").ExecuteAsync(context);

        Assert.Equal("u2", found.UserId);
        Assert.Null(await new CollaboratorByDisplayNameQuery("Old Pal").ExecuteAsync(context));
    }

    [Fact]
    public async Task Workgroups_list_holds_each_workgroup_with_its_members_and_custom_sections_order()
    {
        using var connection = Open(out var context);
        context.AddRange(
            Collaborator("c1", "u1", "Me", isRemoved: false),
            Collaborator("c2", "u2", "Sam Lee", isRemoved: false),
            new WorkgroupView { WorkgroupId = "w1", Name = "Team", ActiveSectionId = "active", CompletedSectionId = "done" },
            new WorkgroupMemberView { WorkgroupId = "w1", MemberUserId = "u1" },
            new WorkgroupMemberView { WorkgroupId = "w1", MemberUserId = "u2" },
            new WorkgroupSectionsView { WorkgroupId = "w1", SectionId = "active", Name = "Active" },
            new WorkgroupSectionsView { WorkgroupId = "w1", SectionId = "done", Name = "Done", Order = 5 },
            new WorkgroupSectionsView { WorkgroupId = "w1", SectionId = "s2", Name = "Two", Order = 2, IsEditable = true },
            new WorkgroupSectionsView { WorkgroupId = "w1", SectionId = "s1", Name = "One", Order = 1, IsEditable = true });
        context.SaveChanges();

        var workgroup = Assert.Single(await new WorkgroupsListQuery().ExecuteAsync(context));

        Assert.Equal("Team", workgroup.Name);
        Assert.Equal(["u1", "u2"], workgroup.Members!.Select(x => x.Collaborator.UserId).Order());
        Assert.Equal(["s1", "s2"], workgroup.SectionsOrder);
        Assert.Equal(4, workgroup.Sections!.Count());
    }

    private static SqliteConnection Open(out ReadContext context)
    {
        var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        context = new ReadContext(connection);
        context.Database.EnsureCreated();
        return connection;
    }

    private static CollaboratorViewItem Collaborator(string id, string userId, string name, bool isRemoved) => new()
    {
        CollaboratorId = id, UserId = userId, OwnerUserId = "u1", DisplayName = name, IsRemoved = isRemoved,
        AdditionalEmails = []
    };
}
