using Microsoft.AspNetCore.Mvc.Filters;

namespace TaskManager.Extensions.Mvc;

/// <summary>
/// Adds the application version to every MVC response under the given header name.
/// </summary>
public class AssemblyVersionHeaderFilter : IResultFilter
{
    private readonly string _headerName;
    private readonly string _version;

    public AssemblyVersionHeaderFilter(string headerName, string version)
    {
        _headerName = headerName;
        _version = version;
    }

    public void OnResultExecuting(ResultExecutingContext context)
    {
        context.HttpContext.Response.Headers[_headerName] = _version;
    }

    public void OnResultExecuted(ResultExecutedContext context)
    {
    }
}
