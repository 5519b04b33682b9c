/*
 * Records each device category and client type a user has saved, as UserDevicesView rows. Every
 * saved device info event initializes a row keyed by owner, category and client together.
 * UserDevicesByViewId builds both the composite view id and the matching expression from those
 * three values.
 */
using System.Linq.Expressions;
using TaskManager.Application;
using TaskManager.Common;
using TaskManager.Common.Devices;
using TaskManager.Common.ReadModel;
using TaskManager.Domain.Users;
using TaskManager.Domain.Users.Events;
using TaskManager.Infrastructure.Views;
using TaskManager.ReadModel.Users.Views;

namespace TaskManager.Infrastructure.DomainEventsObservers;

public class UsersDevicesEventsObserver : UserDomainEventsObserver<UsersDevicesEventsObserver>
{
    private readonly MaterializedViewProjectionWriter<UserDevicesView> _writer;

    public UsersDevicesEventsObserver(MaterializedViewProjectionWriter<UserDevicesView> writer,
        UserProfile userProfile) : base(userProfile)
    {
        _writer = writer;
    }

    public void When(UserDeviceInfoSavedV1 @event)
    {
        // The same owner, category and client always map to the same view id.
        _writer.Initialize(new UserDevicesByViewId(@event.OwnerUserId, @event.Category, @event.Client),
            (view, e) =>
            {
                view.DeviceCategory = e.Category.ToString();
                view.ClientType = e.Client.ToString();
                view.UserId = e.OwnerUserId.Value;
            }, @event);
    }

    private class UserDevicesByViewId(
        Id<User> userId,
        DeviceCategory category,
        ClientType clientType) : IViewByIdSpecification<UserDevicesView>
    {
        private readonly Id<User> _userId = userId;
        /// <summary>
        /// The category and client names are turned into strings once, so the expression compares
        /// against the same ToString values the handler writes.
        /// </summary>
        private readonly string _categoryName = category.ToString();
        private readonly string _clientTypeName = clientType.ToString();

        public Expression<Func<UserDevicesView, bool>> Expression =>
            view => view.UserId == _userId.Value &&
                    view.DeviceCategory == _categoryName &&
                    view.ClientType == _clientTypeName;

        /// <summary>
        /// Composite id joined by semicolons: user id U, category C and client K give "U;C;K", with
        /// each part formatted by its ToString.
        /// </summary>
        public ViewId ViewId { get; } = new($"{userId};{category};{clientType}");
    }
}
