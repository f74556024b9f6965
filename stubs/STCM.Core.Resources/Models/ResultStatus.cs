// Stand-in for the host program's core library STCM.Core.Resources: the outcome of a host service call.
namespace STCM.Core.Resources.Models
{
    /// <summary>
    /// Outcome of a host service call.
    /// </summary>
    public enum ResultStatus
    {
        /// <summary>The call succeeded.</summary>
        Success,

        /// <summary>There was nothing to read.</summary>
        NotFound,

        /// <summary>The call failed; the message says why.</summary>
        Error,
    }
}
