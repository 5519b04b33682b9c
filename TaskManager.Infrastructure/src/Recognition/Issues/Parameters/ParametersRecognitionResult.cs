namespace TaskManager.Infrastructure.Recognition.Issues.Parameters
{
    /// <summary>
    /// Represents result of recognition process of issues parameters.
    /// </summary>
    public record struct ParametersRecognitionResult
    {
        /// <summary>
        /// When false, Parameters holds only its default value and should not be read.
        /// </summary>
        public bool Recognized { get; }
        public IssueParameters Parameters { get; }

        /// <summary>
        /// Private, so the two factory methods below are the only way to build a result and keep
        /// the flag and parameters consistent.
        /// </summary>
        ParametersRecognitionResult(bool recognized, IssueParameters parameters)
        {
            Recognized = recognized;
            Parameters = parameters;
        }

        /// <summary>
        /// Can be used when parser cannot recognize issue parameters.
        /// </summary>
        public static ParametersRecognitionResult NotRecognized() => new ParametersRecognitionResult(false, default);
        
        /// <summary>
        /// Can be used when parser has successfully recognized an issue parameters.
        /// </summary>
        /// <param name="parameters">Recognized issue parameters.</param>
        public static ParametersRecognitionResult Success(IssueParameters parameters) => new ParametersRecognitionResult(true, parameters);
    }
}
