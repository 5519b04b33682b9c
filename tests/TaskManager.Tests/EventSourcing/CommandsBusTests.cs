/*
 * Checks CommandsBus with doubles: Factories supplies a NameValidator for RenameTask and a
 * RenameHandler for any type, and ExecutingQueue runs the handler at once instead of queuing. A
 * shared log keeps validation and handling in call order. The tests show that the bus validates
 * before enqueuing, stamps the source's id on the command, returns a batch id that decodes from
 * URL-safe Base64 to the queue's id, and that one failing validator in a batch keeps every command
 * in it from being handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using TaskManager.Common;
using TaskManager.Common.Extensions.String;
using TaskManager.EventSourcing.Commands;
using Xunit;
using Assert = Xunit.Assert;

namespace TaskManager.Tests.EventSourcing;

public class CommandsBusTests
{
    public class RenameTask : Command
    {
        public string Name { get; init; }
    }

    /// <summary>
    /// Logging comes before the check, so failing validations are recorded too.
    /// </summary>
    private class NameValidator(List<string> log) : IValidateCommand<RenameTask>
    {
        public void Validate(RenameTask command)
        {
            log.Add("validated " + command.Name);
            if (string.IsNullOrEmpty(command.Name))
                throw new ArgumentException("name required");
        }
    }

    private class RenameHandler(List<string> log) : IHandleCommand<RenameTask>
    {
        public void Handle(RenameTask command) => log.Add($"handled {command.Name} from {command.SourceId}");
    }

    private class Factories(List<string> log) : ICreateCommandValidators, ICreateCommandHandler
    {
        IEnumerable<IValidateCommand> ICreateCommandValidators.Create(Type commandType) =>
            commandType == typeof(RenameTask) ? [new NameValidator(log)] : [];

        /// <summary>
        /// Always a RenameHandler whatever the type, since no other command type is sent.
        /// </summary>
        IHandleCommand ICreateCommandHandler.Create(Type commandType) => new RenameHandler(log);
    }

    /// <summary>
    /// Stands for the commands queue: hands each queued command to the handler made for its type.
    /// </summary>
    private class ExecutingQueue(ICreateCommandHandler handlers) : IEnqueueCommand
    {
        private int _nextId;

        public Task<string> EnqueueCommand(ICommand command)
        {
            // The factory returns a non-generic IHandleCommand, so dynamic dispatch picks
            // Handle(RenameTask) at run time.
            dynamic handler = handlers.Create(command.GetType());
            handler.Handle((dynamic)command);
            // Ids count up from 1 per queue instance; each test builds its own bus, so the first
            // send gets "1".
            return Task.FromResult((++_nextId).ToString());
        }
    }

    private class Source : ICommandSource
    {
        public string SourceId => "api";
        public DeviceId DeviceId => DeviceId.Unknown;
    }

    private static (CommandsBus bus, List<string> log) CreateBus()
    {
        var log = new List<string>();
        var factories = new Factories(log);
        return (new CommandsBus(new ExecutingQueue(factories), NullLoggerFactory.Instance, factories), log);
    }

    [Fact]
    public async Task SentCommand_IsValidatedThenHandled_WithTheSourceStampedOnIt()
    {
        var (bus, log) = CreateBus();

        var batchId = await bus.SendAsync(new RenameTask { Name = "a" }, new Source());

        Assert.Equal(["validated a", "handled a from api"], log);
        // The bus returns the queue's id as URL-safe Base64 of its UTF-8 bytes, so decoding gives
        // back "1".
        Assert.Equal("1", batchId.FromBase64UrlSafeString(Encoding.UTF8));
    }

    [Fact]
    public async Task FailingValidator_StopsTheWholeBatch_BeforeAnyCommandIsHandled()
    {
        var (bus, log) = CreateBus();

        // The second command has an empty Name, which makes its validator throw.
        await Assert.ThrowsAsync<ArgumentException>(() =>
            bus.SendAsync<RenameTask>([new RenameTask { Name = "a" }, new RenameTask { Name = "" }], new Source()));

        // "a" is valid yet never handled, so all commands are validated before any reaches the
        // queue.
        Assert.DoesNotContain(log, x => x.StartsWith("handled"));
    }
}
