/*
 * Creates a new MD5 partition stamp calculator on each call, so each partition is hashed from a
 * fresh state.
 */
namespace TaskManager.Infrastructure.Synchronization.Phases.FetchRemoteChanges.LocalStreams
{
    public class Md5StreamHeadPartitionStampCalculatorFactory : ICreateStreamHeadPartitionStampCalculator
    {
        public ICalculateStreamHeadPartitionStamp Create()
        {
            return new Md5StreamPartitionStampCalculator();
        }
    }
}
