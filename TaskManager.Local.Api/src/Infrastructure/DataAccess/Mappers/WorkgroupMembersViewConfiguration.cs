/*
 * Maps workgroup membership rows onto the view_workgroup_members table.
 */
using TaskManager.ReadModel.Workgroups.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class WorkgroupMembersViewConfiguration : IEntityTypeConfiguration<WorkgroupMemberView>
{
    public void Configure(EntityTypeBuilder<WorkgroupMemberView> builder)
    {
        builder.ToTable("view_workgroup_members");
        // Keyed by workgroup and member, so a user appears at most once in each workgroup but may
        // belong to several workgroups.
        builder.HasKey(x => new { x.WorkgroupId, x.MemberUserId });
    }
}
