/*
 * Ninject constraint that accepts a binding only when the binding's metadata, stored under this
 * attribute's full type name, equals the requested agent type.
 */
using Ninject;
using Ninject.Planning.Bindings;

namespace TaskManager.Application
{
	public class InjectAgentAttribute : ConstraintAttribute
	{
		private InjectingAgentType _agentType;
		public InjectAgentAttribute(InjectingAgentType agentType)
		{
			_agentType = agentType;
		}
		public override bool Matches(IBindingMetadata metadata)
			=> metadata.Has(GetType().FullName) && metadata.Get<InjectingAgentType>(GetType().FullName) == _agentType;
	}
}
