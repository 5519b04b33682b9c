namespace TaskManager.Common.Devices;

/// <summary>
/// The client program, by the platform it was built for.
/// </summary>
public enum ClientType
{
    Unknown = 0,
    Windows = 1,
    MacOs = 2,
}
