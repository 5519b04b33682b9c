using System.Text.RegularExpressions;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Users;

public class CreateVirtualUserAliasValidator: IValidateCommand<CreateVirtualUser>
{
	static readonly Regex WhitespaceRegex = new Regex(@"\s");

	/// <summary>
	/// An empty alias passes only when a display name is given; otherwise the alias must hold no
	/// white-space.
	/// </summary>
	public void Validate(CreateVirtualUser command)
	{
		// With a blank alias and a display name present, the alias check is skipped.
		if (string.IsNullOrWhiteSpace(command.Alias) && !string.IsNullOrWhiteSpace(command.DisplayName))
		{
			return;
		}
		// Reached with a null Alias when both alias and display name are blank; Regex.IsMatch
		// needs a non-null input, so a null alias is rejected first.
		if (command.Alias == null)
		{
			throw new InvalidObjectState("Alias is required when no display name is given");
		}
		if (WhitespaceRegex.IsMatch(command.Alias))
		{
			throw new InvalidObjectState("Alias is not allowed to contain any white-space character");
		}
	}
}
