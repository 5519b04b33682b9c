/*
 * Declares change detection for materialized views over an EF Core DbContext. The attribute only
 * silences the S4144 analyzer warning and has no runtime effect.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;

namespace TaskManager.Infrastructure.Views;

[SuppressMessage(
    "Critical Code Smell",
    "S4144:Methods should not have identical implementations",
    Justification = "Both methods have similar structure, but operate on different types (DbContext vs object)")]
public interface IDetectMaterializedViewsChanges
{
    void DetectChanges(DbContext context);
}
