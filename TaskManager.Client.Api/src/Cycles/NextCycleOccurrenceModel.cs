using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TaskManager.Client.Api.Cycles;

/// <summary>
/// Response of the next-occurrence endpoint. Both dates are written as ISO 8601 strings. DueDate is
/// null when the cycle produces no due date.
/// </summary>
public class NextCycleOccurrenceModel
{
    /// <summary> Дата выполнения </summary>
    [JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime Date { get; set; }
    /// <summary> Дата срока выполнения </summary>
    [JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTime? DueDate { get; set; }
}
