/*
 * Minimal project summary: id, title, closed flag and an optional linked issue id.
 */
namespace TaskManager.ReadModel.Projects.Models
{
    public class BasicProjectInfo
    {
        public string Id { get; set; }
        public string? IssueId { get; set; }
        public string Title { get; set; }
        public bool IsClosed { get; set; }
    }
}
