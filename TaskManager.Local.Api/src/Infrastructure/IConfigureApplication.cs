/*
 * Exposes the application data path setting as a string.
 */
namespace TaskManager.Local.Api.Infrastructure;

public interface IConfigureApplication
{
    string ApplicationDataPath { get; }
}
