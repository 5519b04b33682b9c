/*
 * Builds a UserCollaboratorsIdMigrationMap for one user, identified by an Id<User>.
 */
using TaskManager.Domain.Users;
using TaskManager.Common;

namespace TaskManager.Infrastructure.DomainEventsUpcasting;

public interface IBuildUserCollaboratorsIdMigrationMap
{
    UserCollaboratorsIdMigrationMap BuildForUser(Id<User> userId);
}
