/*
 * Extends Autofac assembly scanning so that a registration keeps only the types whose reflection
 * visibility flags mark them as public or internal.
 */
using System;
using Autofac;
using Autofac.Builder;
using Autofac.Features.Scanning;

namespace TaskManager.Infrastructure.DI;

public static class AssemblyScanningExtensions
{
    /// <summary>
    /// Restricts the scanned types to public or internal ones.
    /// </summary>
    /// <returns>The registration builder.</returns>
    public static IRegistrationBuilder<TLimit, TScanningActivatorData, TRegistrationStyle> PublicOrInternalOnly<TLimit, TScanningActivatorData, TRegistrationStyle>(this IRegistrationBuilder<TLimit, TScanningActivatorData, TRegistrationStyle> registration)
        where TScanningActivatorData : ScanningActivatorData
    {
        if (registration == null)
        {
            throw new ArgumentNullException(nameof(registration));
        }

        // A top-level type is either public or not public, and a non-public top-level type is
        // internal. Nested types pass only when they are public or internal, so private, protected
        // and protected-internal nested types drop out.
        return registration.Where(t =>
            t.IsPublic ||
            t.IsNestedPublic ||
            t.IsNestedAssembly ||
            (t.IsNotPublic && !t.IsNested));
    }
}
