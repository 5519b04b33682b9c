/*
 * Represents the outcome of a synchronization phase as a status, with the generic subclass adding
 * a data payload. The static factories on the base class build either plain results or
 * PhaseResult<T>. The generic Failed, Error and parameterless Cancelled variants carry default(T),
 * while Success<T> and Cancelled<T>(data) carry the given value. IsSuccessful is true only for
 * Success, and IsComplete is true for every status except Incomplete.
 */
namespace TaskManager.Infrastructure.Synchronization.Phases
{
    public class PhaseResult
    {
        public PhaseExecutionStatus Status { get; }

        public bool IsSuccessful => Status == PhaseExecutionStatus.Success;

        /// <summary>
        /// No factory here produces Incomplete, so a result that is not complete can only come from
        /// the public PhaseResult&lt;T&gt; constructors.
        /// </summary>
        public bool IsComplete => Status != PhaseExecutionStatus.Incomplete;

        /// <summary>
        /// Being protected, this constructor lets non-generic results be made only through the
        /// factories or by a subclass.
        /// </summary>
        protected PhaseResult(PhaseExecutionStatus status)
        {
            Status = status;
        }

        public static PhaseResult Cancelled()
        {
            return new PhaseResult(PhaseExecutionStatus.Cancelled);
        }

        public static PhaseResult<T> Cancelled<T>()
        {
            return new PhaseResult<T>(PhaseExecutionStatus.Cancelled, default(T));
        }

        public static PhaseResult<T> Cancelled<T>(T data)
        {
            return new PhaseResult<T>(PhaseExecutionStatus.Cancelled, data);
        }

        public static PhaseResult Success()
        {
            return new PhaseResult(PhaseExecutionStatus.Success);
        }

        public static PhaseResult<T> Success<T>(T data)
        {
            return new PhaseResult<T>(PhaseExecutionStatus.Success, data);
        }

        public static PhaseResult Failed()
        {
            return new PhaseResult(PhaseExecutionStatus.Failed);
        }

        public static PhaseResult<T> Failed<T>()
        {
            return new PhaseResult<T>(PhaseExecutionStatus.Failed, default(T));
        }

        public static PhaseResult Error()
        {
            return new PhaseResult(PhaseExecutionStatus.Error);
        }

        public static PhaseResult<T> Error<T>()
        {
            return new PhaseResult<T>(PhaseExecutionStatus.Error, default(T));
        }
    }

    public class PhaseResult<T> : PhaseResult
    {
        public T Data { get; }

        /// <summary>
        /// Public, so callers can build a result with any status and data, including combinations
        /// the factories do not offer.
        /// </summary>
        public PhaseResult(PhaseExecutionStatus status, T data) : base(status)
        {
            Data = data;
        }

        /// <summary>
        /// A result without data (default(T)).
        /// </summary>
        public PhaseResult(PhaseExecutionStatus status) : this(status, default(T))
        {
        }
    }
}
