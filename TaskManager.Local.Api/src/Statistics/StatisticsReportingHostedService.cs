/*
 * Every 10 minutes, for the current schema-upgraded user, this reports the client version and
 * sends device information. The OS name, version and client type are read once from
 * ApplicationDescriptor when the service is built. They are reused on every run.
 */
using Autofac;
using TaskManager.Common.Devices;
using TaskManager.Infrastructure.Mvc.ClientInfo;
using TaskManager.Infrastructure.Users;
using Microsoft.Extensions.Logging;
using TaskManager.Extensions.Diagnostics;
using TaskManager.Application;
using TaskManager.Client.Api.Infrastructure;

namespace TaskManager.Local.Api.Statistics;

public class StatisticsReportingHostedService : CurrentUserScopedJobHostedService
{
    private readonly IReportClientVersion _clientVersionStatistics;
    private readonly string _osPlatformName;
    private readonly Version _version;
    private readonly ClientType _clientType;

    public StatisticsReportingHostedService(
        Microsoft.Extensions.Logging.ILogger<StatisticsReportingHostedService> logger, 
        IUserProfilesService userProfiles,
        ILifetimeScope scope,
        IReportClientVersion clientVersionStatistics
    ) : base(logger, userProfiles, scope, TimeSpan.FromMinutes(10))
    {
        _clientVersionStatistics = clientVersionStatistics;
        _osPlatformName = ApplicationDescriptor.Instance.OsName;
        // Version.Parse throws on a malformed version string, so building the service fails.
        _version = Version.Parse(ApplicationDescriptor.Instance.Version);
        // The client type is fixed at construction, because the OS platform does not change while
        // the process runs.
        _clientType = MapPlatformToClient(ApplicationDescriptor.Instance.OsPlatform);
    }

    protected override void ExecuteScopedJob(
        ILifetimeScope userScope,
        UserProfile userProfile,
        CancellationToken cancellationToken
    )
    {
        if(!userProfile.HasSchemaUpgraded) return;
        
        var userId = userProfile.UserId;
        
        // The same version is sent as both the bundle and the native version. If this call throws,
        // no device information is sent on this run.
        _clientVersionStatistics.ReportClientVersion(
            userId,
            _osPlatformName,
            new ClientAppVersions { BundleVersion = _version, NativeVersion = _version },
            cancellationToken
        );

        // The dispatcher is resolved from the user scope, so it sends for this profile; the device
        // is always reported as a computer.
        var deviceInfoDispatcher = userScope.Resolve<IDispatchUserDeviceInfo>();
        deviceInfoDispatcher.Dispatch(
            userId, 
            DeviceCategory.Computer, 
            _clientType
        );
    }

    /// <summary>
    /// Windows maps to Windows and OSX to MacOs. Any other platform, Linux for example, maps to
    /// Unknown.
    /// </summary>
    private static ClientType MapPlatformToClient(System.Runtime.InteropServices.OSPlatform instanceOsPlatform)
    {
        if (instanceOsPlatform == System.Runtime.InteropServices.OSPlatform.Windows) return ClientType.Windows;
        if (instanceOsPlatform == System.Runtime.InteropServices.OSPlatform.OSX) return ClientType.MacOs;

        return ClientType.Unknown;
    }
}
