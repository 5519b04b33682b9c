using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Versioning;

namespace TaskManager.Extensions.ApiVersioning;

/// <summary>
/// Returns an 412 precondition-failed response in case of an unsupported api version error
/// This is useful if a client sets an unsupported version while the backend does not support the api version,
/// but should not be seen as an error of the client making the request
///
/// On the clients side, the api client should intercept 412 responses and resend the request with a different version.
/// </summary>
public class UnsupportedApiVersionResponseProvider : DefaultErrorResponseProvider
{
    public override IActionResult CreateResponse(ErrorResponseContext context)
    {
        // Only the unsupported-version error is remapped; every other error keeps the status
        // chosen by the base provider.
        if (context.ErrorCode == "UnsupportedApiVersion")
        {
            // Return a precondition-failed response
            context = new ErrorResponseContext(context.Request, 412, context.ErrorCode, context.Message,
                context.MessageDetail);
        }

        return base.CreateResponse(context);
    }
}
