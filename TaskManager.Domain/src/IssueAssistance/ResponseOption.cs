/*
 * A selectable reply that may ask the user for labelled input.
 */
namespace TaskManager.Domain.IssueAssistance;

public class ResponseOption
{
    public string Response { get; set; }

    public bool InputRequired { get; set; }

    public string InputLabel { get; set; }
}
