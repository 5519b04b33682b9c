/*
 * Platforms a client can run on; Unknown is first, so it is the default value.
 */
namespace TaskManager.Common.Devices;

public enum ClientType
{
    Unknown,
    Windows,
    MacOs
}
