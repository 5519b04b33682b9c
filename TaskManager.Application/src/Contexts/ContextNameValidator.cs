/*
 * Validates the name carried by the two context creation commands and the rename command before
 * they are handled. Each public Validate takes the context id and name from its command and passes
 * them to one private check, which throws InvalidObjectState at the first rule broken: white-space
 * other than a plain space, a name the injected uniqueness checker rejects, or more than 50
 * characters.
 */
using System.Text.RegularExpressions;
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Contexts;
using TaskManager.EventSourcing.Commands;

namespace TaskManager.Application.Contexts;

public class ContextNameValidator : IValidateCommand<CreateContext>, IValidateCommand<CreateContextV2>, IValidateCommand<SetContextName>
{
    private const int ContextNameMaxLength = 50;
    
    public ContextNameValidator(ICheckContextNameUniqueness contextNameUniquenessChecker)
    {
        _contextNameUniquenessChecker = contextNameUniquenessChecker;
    }

    public void Validate(CreateContext command)
    {
        Validate(
            command.Id,
            command.Name);
    }
    
    public void Validate(CreateContextV2 command)
    {
        Validate(
            command.Id,
            command.Name);
    }
    
    public void Validate(SetContextName command)
    {
        Validate(
            command.ContextId,
            command.Name);
    }
    
    /// <summary>
    /// The rules run in a fixed order, so a name that both contains a tab and clashes reports only
    /// the tab; for example "Home\tWork" fails the regex, while "Home Work" passes it.
    /// </summary>
    private void Validate(Id<Context> id, string contextName)
    {
        if (WhitespaceRegex.IsMatch(contextName))
            throw new InvalidObjectState("Context name is not allowed to contain white-space characters other than space");

        // The checker receives the context's own id along with the name.
        if (!_contextNameUniquenessChecker.CheckIsUnique(contextName, id))
            throw new InvalidObjectState($"Context name {contextName} already exists");

        // Length counts UTF-16 chars: 50 passes and 51 throws; a null or empty name skips this
        // check.
        if (!string.IsNullOrEmpty(contextName) && contextName.Length > ContextNameMaxLength)
            throw new InvalidObjectState(
                $"Context name can't be longer than {ContextNameMaxLength} characters");
    }

    private readonly ICheckContextNameUniqueness _contextNameUniquenessChecker;
    // match all whitespaces except standard space (0x20)
    private static readonly Regex WhitespaceRegex = new Regex("[^\\S ]");
}
