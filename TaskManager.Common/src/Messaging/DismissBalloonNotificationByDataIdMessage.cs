/*
 * User-scoped message naming a balloon type and a data id. Both are read-only and fixed by the
 * constructor.
 */
namespace TaskManager.Common.Messaging
{
    public class DismissBalloonNotificationByDataIdMessage: UserScopedMessage
    {
        public string BalloonType { get; }
        public string DataId { get; }

        public DismissBalloonNotificationByDataIdMessage(string userId, string balloonType, string dataId) : base(userId)
        {
            BalloonType = balloonType;
            DataId = dataId;
        }
    }
}
