/*
 * Declares a parameterless factory that yields an ICalculateStreamHeadPartitionStamp instance.
 */
namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams;

public interface ICreateStreamHeadPartitionStampCalculator
{
    ICalculateStreamHeadPartitionStamp Create();
}
