/*
 * Domain assertion exception raised by IssuePings.Ping when the collaborator rules refuse a ping.
 */
using System;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.IssuePings.Exceptions;

public class CollaboratorsCannotPingEachOther : Exception, IDomainAssertionException
{
    public CollaboratorsCannotPingEachOther(string message) : base(message)
    {
    }
}
