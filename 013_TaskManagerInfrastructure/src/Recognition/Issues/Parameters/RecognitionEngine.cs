namespace TaskManager.Infrastructure.Recognition.Issues.Parameters;

/// <summary>
/// None turns recognition off.
/// </summary>
public enum RecognitionEngine
{
    None,
    Parser,
    Llm
}
