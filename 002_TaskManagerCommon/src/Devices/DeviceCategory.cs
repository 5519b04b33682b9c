namespace TaskManager.Common.Devices;

/// <summary>
/// The kind of device a client runs on.
/// </summary>
public enum DeviceCategory
{
    Unknown = 0,
    Desktop = 1,
    Mobile = 2,
}
