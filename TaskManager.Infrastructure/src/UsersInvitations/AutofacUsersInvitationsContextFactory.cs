/*
 * Hands out an IUsersInvitationsContext by resolving it from the Autofac lifetime scope given at
 * construction, so each Create call returns whatever that scope's registration yields.
 */
using Autofac;

namespace TaskManager.Infrastructure.UsersInvitations
{
    public class AutofacUsersInvitationsContextFactory : ICreateUsersInvitationsContext
    {
        private readonly ILifetimeScope _parentScope;
        
        public AutofacUsersInvitationsContextFactory(
            ILifetimeScope parentScope)
        {
            _parentScope = parentScope;
        }


        public IUsersInvitationsContext Create()
        {
            return _parentScope.Resolve<IUsersInvitationsContext>();
        }
    }
}
