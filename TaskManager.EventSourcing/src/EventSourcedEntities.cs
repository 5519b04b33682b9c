/*
 * Walks the base-type chain of a type up to the first closed EventSourcedEntity<>, and reports
 * true only when that base's type argument differs from the type tested. For Task :
 * EventSourcedEntity<Task> the answer is false; for SubTask : Task it is true, since the argument
 * is Task.
 */
namespace TaskManager.EventSourcing
{
    public static class EventSourcedEntities
    {
        public static bool IsEntityDerivedType(Type entityType)
        {
            var stack = new Stack<Type>();
            stack.Push(entityType);

            while (stack.Any())
            {
                var type = stack.Pop();

                if (type.IsGenericType)
                {
                    if (type.GetGenericTypeDefinition() == typeof(EventSourcedEntity<>))
                    {
                        if (type.GetGenericArguments().First() !=
                            entityType) return true;
                        return false;
                    }
                    else if (type.BaseType != null)
                    {
                        stack.Push(type.BaseType);
                    }
                }
                else if (type.BaseType != null)
                {
                    stack.Push(type.BaseType);
                }
            }

            return false;
        }
    }
}
