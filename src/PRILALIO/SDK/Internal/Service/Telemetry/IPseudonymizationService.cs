/*
 * Declares async retrieval of a pseudonymized user id for telemetry.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Internal.Service.Telemetry.Result;

namespace PRILALIO.SDK.Internal.Service.Telemetry;

internal interface IPseudonymizationService
{
    Task<PseudonymizationResult> GetPseudonymizedUserId();
}
