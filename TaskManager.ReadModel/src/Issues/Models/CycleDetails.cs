/*
 * Read-model copy of an issue's recurrence settings, built from a CycleDetailsView by Map. The
 * nullable view fields for day of month, month of year and the first and last day flags become
 * plain values, falling back to 0 or false. The next occurrence date and the due date shift stay
 * nullable.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TaskManager.Common.Converters;
using TaskManager.ReadModel.Cycles;

namespace TaskManager.ReadModel.Issues.Models;

public class CycleDetails
{
    /// <summary>
    /// CycleType is written through EnumAsStringConverter, and each DaysOfWeek item through
    /// StringEnumConverter, so days serialize by name (for example Monday) rather than as numbers.
    /// </summary>
    [JsonConverter(typeof(EnumAsStringConverter))]
    public CycleType CycleType { get; set; }

    [JsonProperty(ItemConverterType = typeof(StringEnumConverter))]
    public IReadOnlyCollection<DayOfWeek> DaysOfWeek { get; set; }

    public bool FirstDayOfMonth { get; set; }

    public bool LastDayOfMonth { get; set; }

    public int DayOfMonth { get; set; }

    public int MonthOfYear { get; set; }

    public DateTime? NextOccurrenceDate { get; set; }

    public int Interval { get; set; }

    public int? DueDateShift { get; set; }

    /// <summary>
    /// A null view gives null, so callers can pass an absent cycle straight through. Otherwise each
    /// field is assigned from the view, with missing nullable values turned into 0 or false.
    /// </summary>
    public static CycleDetails? Map(CycleDetailsView? view)
    {
        if (null != view)
        {
            return new CycleDetails
            {
                CycleType = view.CycleType,
                DayOfMonth = view.DayOfMonth.GetValueOrDefault(),
                DaysOfWeek = view.DaysOfWeek,
                FirstDayOfMonth = view.FirstDayOfMonth.GetValueOrDefault(),
                MonthOfYear = view.MonthOfYear.GetValueOrDefault(),
                Interval = view.Interval,
                LastDayOfMonth = view.LastDayOfMonth.GetValueOrDefault(),
                NextOccurrenceDate = view.NextOccurrenceDate,
                DueDateShift = view.DueDateShift
            };
        }

        return null;
    }
}
