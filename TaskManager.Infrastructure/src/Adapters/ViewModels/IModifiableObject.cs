using System.Collections.Generic;

namespace TaskManager.Infrastructure.Adapters.ViewModels;

/// <summary>
/// Interface for ModifiableObjects, which are objects that keep track of their changes.
/// </summary>
internal interface IModifiableObject
{
     /// <summary>
     /// Returns all attributes that are used for equality checks.
     /// </summary>
     public IEnumerable<object> GetEqualityAttributes();

     /// <summary>
     /// Returns the hashcode of the object.
     /// </summary>
     public int GetHashCode();
}
