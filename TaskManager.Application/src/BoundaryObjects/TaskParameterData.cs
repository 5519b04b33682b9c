/*
 * Describes one task parameter: its .NET type, plus a default value and min and max bounds that
 * are kept as strings, and a channel id; the constructor sets all five.
 */
namespace TaskManager.Application.BoundaryObjects;

public class TaskParameterData
{
    public Type Type { get; init; }
    
    public string DefaultValue { get; init; }
    
    public string Min { get; init; }
    
    public string Max { get; init; }
    
    public int ChannelId { get; init; }

    public TaskParameterData(Type type, string defaultValue, string min, string max, int channelId)
    {
        Type = type;
        DefaultValue = defaultValue;
        Min = min;
        Max = max;
        ChannelId = channelId;
    }
}
