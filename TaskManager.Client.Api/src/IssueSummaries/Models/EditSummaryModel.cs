/*
 * Request body for editing a summary; its single field carries the replacement text.
 */
namespace TaskManager.Client.Api.IssueSummaries.Models
{
    public class EditSummaryModel
    {
        public string Text { get; set; }
    }
}
