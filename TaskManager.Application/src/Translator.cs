/*
 * Converts task-domain values into the editor's message and display types. Program links become
 * ProgramData carrying an optional error message, an optional title and a UTF-8 encoded resource
 * image. Parameters and links become editor message objects, and link errors become
 * UserProjectError entries. Only program-not-exist and multiple-program-call errors are mapped;
 * any other error subtype throws.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using System.Text;
using EditorModule.MessageSystem;
using FunctionalProgramming;
using TaskManager.Application.BoundaryObjects;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Properties;
using Parameter = EditorModule.Messages.Parameter;

namespace TaskManager.Application;

internal sealed class Translator
{
    /// <summary>
    /// Takes the task's highest-priority error for the link's program name; with none, the message
    /// and title are None and the plain link image is used.
    /// </summary>
    internal static ProgramData From(ProgramLink link, TaskAggregate task)
    {
        return task.GetHighPriorityErrorOfProgram(link.ProgramName).Match(er => new ProgramData(link.ProgramName.Value, Prelude.Some(ToMessage(er.Error)),
            Prelude.Some(ToTitle(er)), link.Order, From(Prelude.Some(er.Error))), () => new ProgramData(link.ProgramName.Value, 
            Prelude.None, Prelude.None, link.Order, From(Prelude.None)));
    }

    /// <summary>
    /// Same mapping as the overload above, but the error is passed in rather than looked up in a
    /// task.
    /// </summary>
    internal static ProgramData From(ProgramLink link, Option<ProgramLinkError> error)
    {
        return error.Match(er => new ProgramData(link.ProgramName.Value, Prelude.Some(ToMessage(er.Error)),
            Prelude.Some(ToTitle(er)), link.Order, From(Prelude.Some(er.Error))), () => new ProgramData(link.ProgramName.Value,
            Prelude.None, Prelude.None, link.Order, From(Prelude.None)));
    }

    /// <summary>
    /// Picks the resource string for the error kind, or the plain link one for None, and encodes it
    /// as UTF-8; an unrecognized error kind throws NotSupportedException.
    /// </summary>
    internal static ImmutableArray<byte> From(Option<ProgramError> e)
    {
        var bytes = Encoding.UTF8.GetBytes(e.Match(error => error switch
        {
            MultiProgramCallError => Resources.ProgramLinkWithMultiCallErrorImage,
            ProgramNotExistError => Resources.ProgramLinkWithProgramNotExistErrorImage,
            _ => throw new NotSupportedException()
        }, () => Resources.ProgramLink));
        // Copies the encoded bytes one by one into a fresh array of the same length.
        int c = 0;
        var img = new byte[bytes.Length]; 
        foreach (var b in bytes)
        {
            img[c] = b;
            c++;
        }
        // The array is wrapped without copying, so img must not be written after this point.
        return ImmutableCollectionsMarshal.AsImmutableArray(img);
    }
    internal static string ToErrorMessage(ProgramError error)
    {
        return ToMessage(error);
    }

    /// <summary>
    /// Builds the title from the error kind and a separately given program name, for callers that
    /// have no ProgramLinkError.
    /// </summary>
    internal static string ToErrorTitle(ProgramError error, ProgramName programName)
    {
        return error switch
        {
            ProgramNotExistError => string.Format(Resources.ProgramNotExist, programName),
            MultiProgramCallError => string.Format(Resources.MultiProgramCalls, programName),
            _ => throw new InvalidOperationException(),
        };
    }

    internal static string ToErrorTitle(ProgramLinkError programLinkError)
    {
        return ToTitle(programLinkError);
    }

    /// <summary>
    /// Value and default are converted with ToString; the editor parameter has no children, is not
    /// a bit mask and uses the channel id as its Id.
    /// </summary>
    internal static Parameter To(Domain.Task.Parameter parameter)
    {
        return new Parameter
        {
            Value = parameter.Value.ToString(), DefaultValue = parameter.DefaultValue.ToString(), IsSwitchableAsInput = null,
            Children = Array.Empty<Parameter>(), IsBitMask = false, Id = parameter.ChannelId
        };
    }


    /// <summary>
    /// The default value and channel id come from the wrapped parameter, while Value comes from the
    /// run count itself.
    /// </summary>
    internal static Parameter To(RunCountParameter parameter)
    {
        return new Parameter
        {
            Value = parameter.Value.ToString(), DefaultValue = parameter.Parameter.DefaultValue.ToString(), IsSwitchableAsInput = null,
            Children = Array.Empty<Parameter>(), IsBitMask = false, Id = parameter.Parameter.ChannelId
        };
    }

    internal static EditorModule.Messages.ProgramLink To(Domain.Task.ProgramLink programLink)
    {
        return new EditorModule.Messages.ProgramLink
        {
            ProgramName = programLink.ProgramName.Value, Order = programLink.Order
        };
    }

    /// <summary>
    /// Wraps the link error's title and message under error category Error with code 0.
    /// </summary>
    internal static UserProjectError To(ProgramLinkError programLinkError)
    {
        return new UserProjectError(ToTitle(programLinkError), ToMessage(programLinkError.Error),
            new ErrorCode(ErrorCategory.Error, 0), new object());
    }

    private static string ToMessage(ProgramError programError)
    {
        return programError switch
        {
            ProgramNotExistError => Resources.ProgramWasRemovedOrRenamed,
            MultiProgramCallError => Resources.MultiProgramCall_IsForbidden,
            _ => throw new InvalidOperationException()
        };
    }
    private static string ToTitle(ProgramLinkError programLinkError)
    {
        return programLinkError.Error switch
        {
            ProgramNotExistError => string.Format(Resources.ProgramNotExist, programLinkError.ProgramName),
            MultiProgramCallError => string.Format(Resources.MultiProgramCalls, programLinkError.ProgramName),
            _ => throw new InvalidOperationException()
        };
    }
}
