using Microsoft.AspNetCore.Mvc;

namespace TaskManager.Extensions.Mvc.Problems
{
    /// <summary>
    /// A remote API answered with a problem document (RFC 7807); Problem carries it on to the caller.
    /// </summary>
    public class ProblemException : Exception
    {
        public ProblemException(ProblemDetails problem)
            : base(problem?.Detail ?? problem?.Title ?? "The remote API reported a problem.")
        {
            Problem = problem;
        }

        public ProblemDetails Problem { get; }
    }
}
