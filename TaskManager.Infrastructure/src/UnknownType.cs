/*
 * An exception reporting that the given type name is not recognized.
 */
namespace TaskManager.Infrastructure
{
    public class UnknownType : System.Exception
    {
        public UnknownType(string type) : base($"{type} is not konown")
        {

        }
    }
}
