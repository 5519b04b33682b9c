/*
 * Request body carrying the date of the user's latest activity.
 */
namespace TaskManager.Client.Api.Users.Models;

public class RecordUserActivityModel
{
    public DateTime Date { get; set; }
}
