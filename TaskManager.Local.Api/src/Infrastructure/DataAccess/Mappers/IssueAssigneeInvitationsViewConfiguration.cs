/*
 * Maps the issue assignee invitation read model onto view_issue_assignee_invitation with EF Core.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

class IssueAssigneeInvitationsViewConfiguration : IEntityTypeConfiguration<IssueAssigneeInvitationsView>
{
    public void Configure(EntityTypeBuilder<IssueAssigneeInvitationsView> builder)
    {
        builder.ToTable("view_issue_assignee_invitation");
        // Composite key: the same Id may repeat across owners, but each OwnerUserId and Id pair is
        // unique.
        builder.HasKey(x => new { x.OwnerUserId, x.Id });
    }
}
