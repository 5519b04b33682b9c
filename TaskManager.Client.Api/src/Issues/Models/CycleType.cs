/*
 * Recurrence units for cycles; Day is declared last, so its value is 3.
 */
namespace TaskManager.Client.Api.Issues.Models
{
    public enum CycleType
    {
        Week,
        Month,
        Year,
        Day
    }
}
