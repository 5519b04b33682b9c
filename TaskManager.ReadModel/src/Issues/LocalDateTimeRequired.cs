/*
 * Exception raised when a DateTime has the wrong kind; the message names it, e.g. "Local time
 * required, got: Utc".
 */
namespace TaskManager.ReadModel.Issues;

using System;
using TaskManager.Common.Exceptions;

public class LocalDateTimeRequired : InvalidObjectState
{
    public LocalDateTimeRequired(DateTimeKind kind) : base("Local time required, got: " + kind)
    {
    }
}
