/*
 * Domain assertion exception raised when an attachment name exceeds the allowed length.
 */
using System;
using TaskManager.Common.Exceptions;

namespace TaskManager.Application.Issues;

public class AttachmentNameLengthException : Exception, IDomainAssertionException
{
    public AttachmentNameLengthException() : base("Attachment name too long")
    {
    }
}
