/*
 * Cycle units. Day sits last, so Week is 0 and Day is 3.
 */
namespace TaskManager.ReadModel.Cycles;

public enum CycleType
{
    Week,
    Month,
    Year,
    Day
}
