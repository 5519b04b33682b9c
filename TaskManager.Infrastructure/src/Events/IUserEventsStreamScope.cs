/*
 * Extends IEventsStreamScope with a typed User identifier that callers can only read.
 */
using TaskManager.Common;
using TaskManager.Domain.Users;
using TaskManager.EventSourcing;

namespace TaskManager.Infrastructure.Events;

public interface IUserEventsStreamScope : IEventsStreamScope
{
    Id<User> UserId { get; }
}
