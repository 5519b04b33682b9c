/*
 * Three agent kinds, which take the default underlying values 0, 1 and 2.
 */
using AgentModel.Contract;
using EditorModule.MessageSystem;
using Ninject;

namespace TaskManager.Application;

public enum InjectingAgentType
{
    TaskPresenterManager,
    
    TaskManagerPresenterManager,

    Serializer
}
