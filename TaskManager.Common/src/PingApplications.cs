/*
 * Application names kept as static readonly strings rather than constants, so they cannot be used
 * in switch cases or attributes.
 */
namespace TaskManager.Common;

public class PingApplications
{
    public static readonly string LocalApi = "LocalApi";
    public static readonly string PublicApi = "PublicApi";
    public static readonly string Gateway = "Gateway";
    public static readonly string CES = "CES";
    public static readonly string AuthApi = "AuthApi";
    public static readonly string Storage = "Storage";
}
