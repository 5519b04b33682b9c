/*
 * Maps workgroup section issue assignation views onto view_workgroup_section_issue_assignation,
 * keyed by the single ViewId column instead of by section or issue identifiers.
 */
using TaskManager.ReadModel.Workgroups.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class WorkgroupSectionIssueAssignationViewConfiguration
    : IEntityTypeConfiguration<WorkgroupSectionIssueAssignationView>
{
    public void Configure(EntityTypeBuilder<WorkgroupSectionIssueAssignationView> builder)
    {
        builder.ToTable("view_workgroup_section_issue_assignation");
        builder.HasKey(x => x.ViewId);
    }
}
