namespace TaskManager.Infrastructure.Recognition.Issues.Parameters;

/// <summary>
/// None turns recognition off.
/// </summary>
public enum RecognitionEngine
{
    None,
    Parser,
    /// <summary>The name some callers use for Parser.</summary>
    Default = Parser,
    Llm,
    /// <summary>The name some callers use for Llm.</summary>
    Openrouter = Llm
}
