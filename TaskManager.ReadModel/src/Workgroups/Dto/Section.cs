/*
 * An immutable section entry holding its id, name, read-only flag and creation date.
 */
namespace TaskManager.ReadModel.Workgroups.Dto;

public record Section(
    string Id,
    string Name,
    bool Readonly,
    DateTime AddDate);
