/*
 * Maps the issues management mode read model onto view_issues_management_modes with EF Core;
 * OwnerUserId is the key, so each owner has at most one row.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.IssuesManagementModes.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class IssuesManagementModeViewConfiguration : IEntityTypeConfiguration<IssuesManagementModeView>
{
    public void Configure(EntityTypeBuilder<IssuesManagementModeView> builder)
    {
        builder.ToTable("view_issues_management_modes");
        builder.HasKey(x => x.OwnerUserId);
    }
}
