using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using TaskManager.Identity;

namespace TaskManager.Infrastructure.Mvc;

/// <summary>
/// An impersonating user may read but not change anything: for such a user every request other
/// than GET, HEAD or OPTIONS is answered with 200 OK without running its action.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class SkipModificationsByImpersonatedUserAttribute : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var request = context.HttpContext.Request;
        if (HttpMethods.IsGet(request.Method)
            || HttpMethods.IsHead(request.Method)
            || HttpMethods.IsOptions(request.Method))
        {
            return;
        }

        if (context.HttpContext.User.IsUserImpersonated())
        {
            context.Result = new OkResult();
        }
    }
}
