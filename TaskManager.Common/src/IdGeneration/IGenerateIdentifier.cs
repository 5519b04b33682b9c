namespace TaskManager.Common.IdGeneration;

public interface IGenerateIdentifier
{
    /// <summary>
    /// Each call returns the next identifier as a long.
    /// </summary>
    long Next();
}
