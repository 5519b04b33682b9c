/*
 * Read-only map from string keys to issue sequences; DefaultNamingStrategy keeps keys unchanged in
 * JSON even when the serializer camel-cases names.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TaskManager.ReadModel.Issues.Contract;

[JsonDictionary(NamingStrategyType = typeof(DefaultNamingStrategy))]
public class IssuesByList<T> : ReadOnlyDictionary<string, IEnumerable<T>>
{
    public IssuesByList(IDictionary<string, IEnumerable<T>> dictionary) : base(dictionary) { }
}
