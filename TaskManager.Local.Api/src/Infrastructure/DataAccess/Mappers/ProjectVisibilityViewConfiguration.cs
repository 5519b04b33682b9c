/*
 * Maps the project visibility view onto view_projects_visibilities with ViewId as the primary key,
 * while remaining properties are mapped by convention.
 */
using TaskManager.ReadModel.Projects.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class ProjectVisibilityViewConfiguration : IEntityTypeConfiguration<ProjectVisibilityView>
{
    public void Configure(EntityTypeBuilder<ProjectVisibilityView> builder)
    {
        builder.ToTable("view_projects_visibilities");
        builder.HasKey(x => x.ViewId);
    }
}
