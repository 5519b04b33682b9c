/*
 * EF Core context over the users_invitations table, exposing the invitation set and a
 * parameterless save for IUsersInvitationsContext; its model comes from a nested mapper plus the
 * returning-clause convention.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System;
using System.Threading.Tasks;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.UsersInvitations;

namespace TaskManager.Local.Api.Infrastructure.DataAccess.UsersInvitations
{
    internal partial class UsersInvitationsContext : DbContext, IUsersInvitationsContext
    {
        public UsersInvitationsContext(DbContextOptions<UsersInvitationsContext> options)
           : base(options)
        {

        }

        public DbSet<UserInvitation> UsersInvitations => Set<UserInvitation>();

        /// <summary>
        /// Drops the row count the base call returns, matching the interface's plain Task.
        /// </summary>
        public async Task SaveChangesAsync()
        {
            await base.SaveChangesAsync();
        }

        protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
        {
            base.ConfigureConventions(configurationBuilder);

            configurationBuilder.Conventions.Add(_ => new DoNotUseReturningClauseConvention());
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfiguration(new UsersInvitationsMapper());

            base.OnModelCreating(modelBuilder);
        }

        private class UsersInvitationsMapper : IEntityTypeConfiguration<UserInvitation>
        {
            public void Configure(EntityTypeBuilder<UserInvitation> builder)
            {
                builder.ToTable("users_invitations");
                // One invitation per sender and email: a second invitation from the same sender to
                // the same address collides on the key.
                builder.HasKey(x => new { x.SenderId, x.Email });
                // UserIdConverter stores the sender id as a string column.
                builder.Property(x => x.SenderId).HasConversion<string>(new UserIdConverter());
            }
        }

    }
}
