/*
 * Gives each controller without its own version or version-neutral attribute every configured
 * version, wrapped as AutoApiVersion so version matching can tell them from declared ones.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Versioning.Conventions;

namespace TaskManager.Extensions.ApiVersioning;

public class UnspecifiedVersionMatchesAllConvention : IControllerConvention
{
    private readonly Version[] _implementedApiVersions;

    public UnspecifiedVersionMatchesAllConvention(params Version[] implementedApiVersions)
    {
        _implementedApiVersions = implementedApiVersions;
    }

    public bool Apply(IControllerConventionBuilder controller, ControllerModel controllerModel)
    {
        // Returning false leaves controllers with explicit versioning attributes untouched.
        if (controllerModel.Attributes.Any(x => x is ApiVersionAttribute or ApiVersionNeutralAttribute))
        {
            return false;
        }

        // With no versions passed, the controller gets none, but true is still returned.
        foreach (Version apiVersion in _implementedApiVersions)
        {
            controller.HasApiVersion(new AutoApiVersion(apiVersion));
        }

        return true;
    }
}
