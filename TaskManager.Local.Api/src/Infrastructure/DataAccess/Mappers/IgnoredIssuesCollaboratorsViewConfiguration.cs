/*
 * Maps the ignored-issues collaborators read model onto view_ignored_issues_collaborators with EF
 * Core.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

class IgnoredIssuesCollaboratorsViewConfiguration : IEntityTypeConfiguration<IgnoredIssuesCollaboratorsView>
{
    public void Configure(EntityTypeBuilder<IgnoredIssuesCollaboratorsView> builder)
    {
        builder.ToTable("view_ignored_issues_collaborators");
        // Keyed by CollaboratorUserId alone, so each collaborator user has at most one row.
        builder.HasKey(x => x.CollaboratorUserId);
    }
}
