/*
 * Maps the users' known languages view to the view_users_known_languages table, keyed on user id
 * and language together, so each pair can be stored only once.
 */
using TaskManager.ReadModel.Users.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.Mappers;

public class UsersKnownLanguagesViewConfiguration : IEntityTypeConfiguration<UsersKnownLanguagesView>
{
    public void Configure(EntityTypeBuilder<UsersKnownLanguagesView> builder)
    {
        builder.ToTable("view_users_known_languages");
        // Each user keeps one row per language.
        builder.HasKey(x => new { x.UserId, x.Language });
    }
}
