/*
 * Supplies the base address and API version for the users removal HTTP client.
 */
using System;

namespace TaskManager.Infrastructure.UsersRemoval;

public interface IConfigureUsersRemovalHttpClient 
{ 
    Uri BaseAddress { get; } 
    string ApiVersion { get; } 
}
