/*
 * Returns the untyped handler for a command type given as a Type.
 */
using System;

namespace TaskManager.EventSourcing.Commands
{
    public interface ICreateCommandHandler
    {
        IHandleCommand Create(Type commandType);
    }
}
