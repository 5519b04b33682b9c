/*
 * Returns untyped validators for a command type; CommandsBus casts each to its typed form.
 */
using System;
using System.Collections.Generic;

namespace TaskManager.EventSourcing.Commands
{
    public interface ICreateCommandValidators
    {
        IEnumerable<IValidateCommand> Create(Type commandType);
    }
}
