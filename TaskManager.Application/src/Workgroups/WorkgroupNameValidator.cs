/*
 * Applies one name rule to both the workgroup creation command and the workgroup rename command.
 */
using System;
using TaskManager.Common.Exceptions;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Workgroups; 

public class WorkgroupNameValidator : IValidateCommand<CreateWorkgroup>, IValidateCommand<ChangeWorkgroupName>
{
	public void Validate(CreateWorkgroup command)
	{
		ValidateWorkgroupName(command.Name);
	}

	public void Validate(ChangeWorkgroupName command)
	{
		ValidateWorkgroupName(command.Name);
	}

	private void ValidateWorkgroupName(string name)
	{
		// Null, empty and all-white-space names fail, as does any name longer than 100 characters;
		// a name of exactly 100 characters passes.
		if (String.IsNullOrWhiteSpace(name) || name.Length > 100)
			{
				throw new InvalidObjectState("Invalid group name - cannot be empty and must be lower than 100 characters");
			}
	}
}
