/*
 * Exception raised when a DateTime has the wrong kind; the message names it, e.g. "UTC time
 * required, got: Local".
 */
namespace TaskManager.ReadModel.Issues;

using System;
using TaskManager.Common.Exceptions;

public class UtcDateTimeRequired : InvalidObjectState
{
    public UtcDateTimeRequired(DateTimeKind kind) : base("UTC time required, got: " + kind)
    {
    }
}
