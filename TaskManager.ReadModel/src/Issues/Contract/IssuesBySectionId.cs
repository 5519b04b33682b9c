/*
 * Read-only wrapper over the given dictionary of string keys to sequences; its JsonDictionary
 * attribute keeps keys exactly as stored when serialized.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TaskManager.ReadModel.Issues.Contract;

[JsonDictionary(NamingStrategyType = typeof(DefaultNamingStrategy))]
public class IssuesBySectionId<T> : ReadOnlyDictionary<string, IEnumerable<T>>
{
    public IssuesBySectionId(IDictionary<string, IEnumerable<T>> dictionary) : base(dictionary) { }
}
