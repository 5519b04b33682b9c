/*
 * Value type that wraps a device identifier string, which the constructor requires to be
 * non-blank. Equality and hashing use the exact string. A default DeviceId has a null Value,
 * hashes to 0 and equals other defaults.
 */
using TaskManager.Common.Exceptions;

namespace TaskManager.Common;

public readonly struct DeviceId : IEquatable<DeviceId>
{
    /// <summary>
    /// Shared placeholder that DeviceIdConverter returns when the JSON holds no usable string.
    /// </summary>
    public static DeviceId Unknown = new DeviceId("<unknown>");

    public DeviceId(string deviceId)
    {
        Assert.NotEmpty<ArgumentRequired>(deviceId, nameof(deviceId));
        Value = deviceId;
    }

    public string Value { get; }

    public bool Equals(DeviceId other)
    {
        return Value == other.Value;
    }

    public override bool Equals(object? obj)
    {
        return obj is DeviceId other && Equals(other);
    }

    public override int GetHashCode()
    {
        return Value == null ? 0 : Value.GetHashCode();
    }

    public static bool operator ==(DeviceId left, DeviceId right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(DeviceId left, DeviceId right)
    {
        return !left.Equals(right);
    }
}
