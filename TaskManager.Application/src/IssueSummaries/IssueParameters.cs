/*
 * Holds optional issue attributes as an immutable record. Each property is backed by a readonly
 * field that can be set only in an object initializer, and any value left unset stays null.
 */
namespace TaskManager.Application.IssueSummaries;

public record IssueParameters
{
    readonly string ? _title;
    readonly string ? _assigneeName;
    readonly DateTime ? _dueDate;
    readonly DateTime ? _reminder;
    readonly string ? _projectName;

    public IssueParameters()
    {
    }

    public string ? Title { get => _title; init => _title = value; }
    public string ? AssigneeName { get => _assigneeName; init => _assigneeName = value; }
    public DateTime ? DueDate { get => _dueDate; init => _dueDate = value; }
    public DateTime ? Reminder { get => _reminder; init => _reminder = value; }
    public string ? ProjectName { get => _projectName; init => _projectName = value; }
}
