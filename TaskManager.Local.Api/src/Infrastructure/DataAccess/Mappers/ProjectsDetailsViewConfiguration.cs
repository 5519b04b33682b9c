/*
 * Maps project details rows onto view_projects_details, with one row for each project and issue
 * pair.
 */
using TaskManager.ReadModel.Projects.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class ProjectsDetailsViewConfiguration : IEntityTypeConfiguration<ProjectDetailsView>
{
    public void Configure(EntityTypeBuilder<ProjectDetailsView> builder)
    {
        builder.ToTable("view_projects_details");
        // Composite key: the same issue may appear under several projects, but only once per
        // project.
        builder.HasKey(x => new { x.ProjectId, x.IssueId });

        // IssueState is stored as its string name.
        builder.Property(x => x.IssueState)
            .HasConversion<string>();
    }
}
