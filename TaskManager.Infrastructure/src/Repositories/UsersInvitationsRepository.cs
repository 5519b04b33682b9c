/*
 * Entity Framework repository for user invitations. Every method creates its own context from the
 * factory and disposes it when done, so no tracked state is shared between calls. Pending
 * invitations are handed out through a peek timestamp that hides each one for an hour after it is
 * taken.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using TaskManager.Application.Users;
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.Infrastructure.UsersInvitations;

namespace TaskManager.Infrastructure.Repositories
{
    public class UsersInvitationsRepository : IUsersInvitationsRepository
    {
        private readonly ICreateUsersInvitationsContext _contextFactory;

        public UsersInvitationsRepository(ICreateUsersInvitationsContext contextFactory) => _contextFactory = contextFactory;

        public async Task<UserInvitation?> GetByEmail(Id<User> senderId, string email)
        {
            using (var context = _contextFactory.Create())
            {
                // SingleOrDefaultAsync throws if a sender has more than one invitation with the
                // same email, and returns null if there is none.
                return await context.UsersInvitations.SingleOrDefaultAsync(x => x.SenderId == senderId && x.Email == email);
            }
        }

        public async Task<UserInvitation?> GetNextPending()
        {
            using (var context = _contextFactory.Create())
            {
                // Eligible invitations are those not yet sent and either never peeked or last
                // peeked over an hour ago. For example, one peeked at 10:00 is skipped at 10:30
                // but returned again at 11:01.
                var invitation = await context.UsersInvitations.FirstOrDefaultAsync(x => x.InvitedAt.HasValue == false
                                                                                            && (x.LastPeekAt.HasValue == false || x.LastPeekAt.Value < ApplicationTime.UtcNow.AddHours(-1)));
                if (invitation == null)
                    return null;
                // Records the peek and saves it before returning, so another caller within the
                // hour does not get the same invitation.
                context.UsersInvitations.Update(invitation.Peeked());
                await context.SaveChangesAsync();
                return invitation;
            }
        }

        public async Task Add(UserInvitation invitation)
        {
            using (var context = _contextFactory.Create())
            {
                context.UsersInvitations.Add(invitation);
                // Nothing is written until SaveChangesAsync runs on this short-lived context.
                await context.SaveChangesAsync();
            }
        }

        public async Task Update(UserInvitation invitation)
        {
            using (var context = _contextFactory.Create())
            {
                context.UsersInvitations.Update(invitation);
                await context.SaveChangesAsync();
            }
        }
    }
}
