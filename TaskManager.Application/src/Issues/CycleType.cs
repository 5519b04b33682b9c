/*
 * Lists the recurrence periods; Day comes last, so its numeric value is 3 and reordering would
 * change stored values.
 */
namespace TaskManager.Application.Issues;
public enum CycleType
{
  Week,
  Month,
  Year,
  Day
}
