/*
 * Issue title capped at 250 characters; Create returns null for null and truncates longer text
 * with Normalize, so the private constructor's length check always passes through Create.
 */
using TaskManager.Common;
using TaskManager.Common.Exceptions;
using TaskManager.Domain.Issues.Exceptions;

namespace TaskManager.Domain.Issues;

public class Title
{
    public string Value { get; }

    private Title(string value)
    {
        Assert.ArgumentNotNull<ArgumentRequired>("value");
        Assert.True<IssueTitleTooLong>(value.Length <= 250, 250);

        Value = value;
    }

    public static Title? Create(string? title)
    {
        if (title == null)
        {
            return null;
        }

        return new Title(Normalize(title));
    }

    public static string Normalize(string title)
    {
        if (title.Length <= 250)
        {
            return title;
        }

        // Keeps the first 250 characters: a 300-character title comes out at 250.
        return title[..250];
    }
}
