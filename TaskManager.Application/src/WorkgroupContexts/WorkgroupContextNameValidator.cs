/*
 * Validates context names for both the create and rename commands by sending both to one private
 * check. That check rejects, in this order: names containing white-space other than a plain space,
 * names the uniqueness checker reports as taken for this id and workgroup, and names longer than
 * 50 characters. Each rejection throws InvalidObjectState.
 */
using System.Text.RegularExpressions;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Workgroups;
using TaskManager.Domain.WorkgroupContexts;
using TaskManager.EventSourcing;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.WorkgroupContexts;

public class WorkgroupContextNameValidator : IValidateCommand<CreateWorkgroupContext>, IValidateCommand<SetWorkgroupContextName>
{
	private const int ContextNameMaxLength = 50;
	/// <summary>
	/// The pattern [^\S ] matches any white-space character except a plain space, so "My tag"
	/// passes while a tab or newline fails.
	/// </summary>
	private static readonly Regex WhitespaceRegex = new Regex(@"[^\S ]");
	private readonly ICheckWorkgroupContextNameUniqueness _contextNameUniquenessChecker;

	public WorkgroupContextNameValidator(ICheckWorkgroupContextNameUniqueness contextNameUniquenessChecker)
	{
		_contextNameUniquenessChecker = contextNameUniquenessChecker;
	}

	public void Validate(CreateWorkgroupContext command)
	{
		Validate(command.Id, command.Name, command.WorkgroupId);
	}

	public void Validate(SetWorkgroupContextName command)
	{
		Validate(command.ContextId, command.Name, command.WorkgroupId); 
	}

	private void Validate(Id<WorkgroupContext> id, string contextName, Id<Workgroup> workgroupId)
	{
		// A null name makes Regex.IsMatch throw ArgumentNullException here, before the uniqueness
		// and length checks are reached.
		if (WhitespaceRegex.IsMatch(contextName))
		{
			throw new InvalidObjectState("Board tag name is not allowed to contain white-space characters other than space");
		}

		if (!_contextNameUniquenessChecker.CheckIsUnique(contextName, id, workgroupId))
		{
			throw new InvalidObjectState($"Board tag name {contextName} already exists in this workgroup");
		}

		// A length of 50 passes and 51 throws. A null or empty name skips this length check.
		if (!string.IsNullOrEmpty(contextName) && contextName.Length > ContextNameMaxLength)
		{
			throw new InvalidObjectState($"Board tag name can't be longer than {ContextNameMaxLength} characters");
		}
	}
}
