using TaskManager.Domain.Users;

namespace TaskManager.Local.Api.Infrastructure.DataAccess;

/// <summary>
/// Stores an Id&lt;User&gt; as its string value.
/// </summary>
public class UserIdConverter : IdValueConverter<User>
{
}
