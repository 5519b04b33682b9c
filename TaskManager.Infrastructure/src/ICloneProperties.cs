/*
 * Copies properties from a source object onto a target object.
 */
namespace TaskManager.Infrastructure;

public interface ICloneProperties
{
    void CloneProperties(object source, object target);
}
