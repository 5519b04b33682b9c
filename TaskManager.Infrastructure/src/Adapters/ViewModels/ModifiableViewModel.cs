/*
 * Gives view models a hash built from their equality attributes in order, starting at 17 and
 * multiplying by 31 per value, with nulls counting as zero, so editors can detect changes.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;

namespace TaskManager.Infrastructure.Adapters.ViewModels;

public abstract class ModifiableViewModel : ObservableObject, IModifiableObject
{
    public override int GetHashCode()
    {
        var hashCode = 17;

        foreach (var value in GetEqualityAttributes())
        {
            hashCode = (hashCode * 31) + (value != null ? value.GetHashCode() : 0);
        }

        return hashCode;
    }

    public abstract IEnumerable<object> GetEqualityAttributes();
}
