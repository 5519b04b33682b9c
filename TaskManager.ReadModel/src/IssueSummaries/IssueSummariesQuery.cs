/*
 * Reads issue summaries for a given set of ids from the materialized IssueSummaryView and reshapes
 * each row into an IssueSummary, with the text nested in an IssueSummaryContent. Rows are filtered
 * by id, sorted by SummaryId and loaded into a list before being returned.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TaskManager.Common.ReadModel;
using TaskManager.ReadModel.IssueSummaries.Views;

namespace TaskManager.ReadModel.IssueSummaries
{
    public class IssueSummariesQuery : IQuery<IEnumerable<IssueSummary>>
    {
        private readonly IReadOnlyCollection<string> _summaryIds;

        public IssueSummariesQuery(IReadOnlyCollection<string> summaryIds) => _summaryIds = summaryIds;

        public IEnumerable<IssueSummary> Execute(IMaterializedViewsReadContext context)
        {
            // Ids missing from the view produce no row. Repeated ids also add no extra rows,
            // because the filter is a membership test on each view row.
            return context.View<IssueSummaryView>()
                .Where(s => _summaryIds.Contains(s.SummaryId))
                .OrderBy(s => s.SummaryId)
                .Select(s => new IssueSummary
                {
                    SummaryId = s.SummaryId,
                    Status = s.Status,
                    Content = new IssueSummaryContent
                    {
                        Text = s.Text
                    }
                })
                .ToList();
        }
    }

    public class IssueSummary
    {
        public string SummaryId { get; set; }
        public IssueSummaryContent Content { get; set; }
        /// <summary>
        /// Json.NET writes the status as its enum member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public IssueSummaryStatus Status { get; set; }
    }

    public class IssueSummaryContent
    {
        public string Text { get; set; }
    }
}
