/*
 * Reports a pseudonymization outcome as a Contracts.Result, adding the pseudonym id and its type
 * as two settable string properties that start as null.
 */
#region

using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;

#endregion

namespace PRILALIO.SDK.Internal.Service.Telemetry.Result
{
    [Preserve]
    internal class PseudonymizationResult : Contracts.Result
    {
        /// <summary>
        ///     Pseudonym Id
        /// </summary>
        [Preserve]
        public string PseudonymId { get; set; }

        /// <summary>
        ///     Pseudonym Id Type
        /// </summary>
        [Preserve]
        public string PseudonymIdType { get; set; }
    }
}
