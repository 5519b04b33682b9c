/*
 * Message that moves a named program link from one order to another, validating all three
 * arguments before storing them.
 */
using System;

namespace TaskManager.Application.Messages.TaskPresenter
{
    public sealed class UpdateProgramLinkOrder
    {
        public string ProgramName { get; }
        public int OldOrder { get; }
        public int NewOrder { get; }

        public UpdateProgramLinkOrder(string programName, int oldOrder, int newOrder)
        {
            // Null, empty or whitespace names throw an ArgumentException with a null message. For
            // the orders, zero passes and only negative values throw, so ("P", 0, 2) succeeds
            // while ("P", -1, 2) fails on oldOrder.
            if (string.IsNullOrWhiteSpace(programName))
                throw new ArgumentException(null, nameof(programName));

            if (int.IsNegative(oldOrder))
                throw new ArgumentException(null, nameof(oldOrder));

            if (int.IsNegative(newOrder))
                throw new ArgumentException(null, nameof(newOrder));

            ProgramName = programName;
            OldOrder = oldOrder;
            NewOrder = newOrder;

        }
    }
}
