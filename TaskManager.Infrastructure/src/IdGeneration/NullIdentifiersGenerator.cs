using TaskManager.Common.IdGeneration;

namespace TaskManager.Infrastructure.IdGeneration;

/// <summary>
/// The identifier generator outside a user profile scope, where none is configured: identifiers
/// are generated per user, so asking it for one fails.
/// </summary>
public class NullIdentifiersGenerator : IGenerateIdentifier
{
    public long Next()
    {
        throw new InvalidOperationException("Identifiers are generated only within a user profile scope");
    }
}
