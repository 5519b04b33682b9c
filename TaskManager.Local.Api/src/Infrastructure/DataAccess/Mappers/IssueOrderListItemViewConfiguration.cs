/*
 * Maps the issue order list item read model onto view_issues_order_list with EF Core, using Id as
 * the primary key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using TaskManager.ReadModel.Issues.Views;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class IssueOrderListItemViewConfiguration : IEntityTypeConfiguration<IssueOrderListItemView>
{
    public void Configure(EntityTypeBuilder<IssueOrderListItemView> builder)
    {
        builder.ToTable("view_issues_order_list");
        builder.HasKey(x => x.Id);
    }
}
