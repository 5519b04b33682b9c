/*
 * Message asking for a named file to be deserialized for a component Guid. The base Message holds
 * a ReturnAddressHeader typed to SuccessfulResult, which is passed straight through from the
 * constructor. The file name and component Guid are internal and stored unchecked.
 */
using AgentModel;
using AgentModel.Messages;
using EditorModule.MessageSystem;
using EditorModule.MessageSystem.CommandHeaders;
using FunctionalProgramming;
using System;
using System.Collections.Immutable;

namespace TaskManager.Application.Messages.Serializer
{
    public sealed class Deserialize : Message<ReturnAddressHeader<SuccessfulResult>>
    {
        public Deserialize(ReturnAddressHeader<SuccessfulResult> header, string fileName, Guid componentUId) : base(header)
        {
            FileName = fileName;
            ComponentUId = componentUId;
        }

        internal string FileName { get; }
        internal Guid ComponentUId { get; }
    }
}
