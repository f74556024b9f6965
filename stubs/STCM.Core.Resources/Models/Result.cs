// Stand-in for the host program's core library STCM.Core.Resources: the result of a host service call.
namespace STCM.Core.Resources.Models
{
    /// <summary>
    /// Result of a host service call.
    /// </summary>
    public sealed class Result<T>(ResultStatus status, T? data = default, string message = "")
    {
        /// <summary>
        /// Gets the outcome.
        /// </summary>
        public ResultStatus Status { get; } = status;

        /// <summary>
        /// Gets the value read, if any.
        /// </summary>
        public T? Data { get; } = data;

        /// <summary>
        /// Gets the reason of a failure.
        /// </summary>
        public string Message { get; } = message;
    }
}
