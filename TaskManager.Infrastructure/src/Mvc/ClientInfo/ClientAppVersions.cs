/*
 * Versions a client reports about itself; IsEmpty is true only when neither version was supplied.
 */
using System;

namespace TaskManager.Infrastructure.Mvc.ClientInfo
{
    public class ClientAppVersions
    {
        public Version BundleVersion { get; set; }

        public Version NativeVersion { get; set; }

        public bool IsEmpty => BundleVersion == null && NativeVersion == null;
    }
}
