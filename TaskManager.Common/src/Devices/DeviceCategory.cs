/*
 * Kinds of device; Computer is first, so it is the default value.
 */
namespace TaskManager.Common.Devices;

public enum DeviceCategory
{
    Computer,
    Desktop,
    Mobile
}
