/*
 * Exposes UserInvitation rows as an EF Core DbSet, and SaveChangesAsync persists changes to them.
 * Because the context is IDisposable, each created context should be disposed.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Domain.Users;

namespace TaskManager.Infrastructure.UsersInvitations;

public interface IUsersInvitationsContext : IDisposable
{
    DbSet<UserInvitation> UsersInvitations { get; }

    Task SaveChangesAsync();
}
