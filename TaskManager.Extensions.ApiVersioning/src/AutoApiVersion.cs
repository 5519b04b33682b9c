/*
 * An API version built from a Version's major and minor parts, whose type marks versions that were
 * assigned automatically.
 */
using Microsoft.AspNetCore.Mvc;

namespace TaskManager.Extensions.ApiVersioning;

public class AutoApiVersion : ApiVersion
{
    public AutoApiVersion(Version version) : base(version.Major, version.Minor)
    {
    }
}
