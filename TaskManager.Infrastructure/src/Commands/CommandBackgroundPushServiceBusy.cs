/*
 * Exception whose message names the commands batch id passed to its constructor.
 */
using System;

namespace TaskManager.Infrastructure.Commands
{
  public class CommandBackgroundPushServiceBusy : Exception
  {
    public CommandBackgroundPushServiceBusy(string batchId)
      : base($"Command background push service is busy by commands batch {batchId}")
    { }
  }
}
