namespace TaskManager.Common.TimeTokens;

public interface IConfigureTimeTokens
{
    TimeSpan ValidityPeriod { get; }
    /// <summary>
    /// The secret comes from configuration, and ValidityPeriod bounds how long a token stays valid.
    /// </summary>
    string Secret { get; }
}
