/*
 * One reply choice offered in a response proposal, optionally needing extra input shown with a
 * label.
 */
namespace TaskManager.ReadModel.IssueAssistance;

public class ResponseOption
{
    public string Response { get; set; }
    public bool InputRequired { get; set; }
    public string InputLabel { get; set; }
}
