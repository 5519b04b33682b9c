/*
 * Immutable record of an entitlement: a name, a product id and three optional timestamps. Every
 * property is required, so an object initializer must set all five.
 */
using System;
using TaskManager.Common;
using TaskManager.Common.Exceptions;

namespace TaskManager.Domain.Entitlements;

public record Entitlement
{
    private readonly string _name;

    public required string Name
    {
        get => _name;
        init
        {
            // This check runs in the init accessor, so it also applies when a with-expression sets
            // Name, not only when the record is first created.
            Assert.ArgumentNotNull<ArgumentRequired>(value, nameof(Name));

            _name = value;
        }
    }

    public required string ProductId { get; init; }
    public required DateTime? GracePeriodExpires { get; init; }
    public required DateTime? Expires { get; init; }
    public required DateTime? UnsubscribeDetectedAt { get; init; }
}
