/*
 * Domain assertion exception raised when an attachment file exceeds the allowed size.
 */
using System;
using TaskManager.Common.Exceptions;

namespace TaskManager.Application.Issues;

public class AttachmentSizeException : Exception, IDomainAssertionException
{
    public AttachmentSizeException() : base("Attachment size is too big")
    {
    }
}
