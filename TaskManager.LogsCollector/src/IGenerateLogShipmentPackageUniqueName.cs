/*
 * Produces package names, either with or without a session id argument.
 */
namespace TaskManager.LogsCollector;

public interface IGenerateLogShipmentPackageUniqueName
{
    string Generate();
    string Generate(string sessionId);
}
