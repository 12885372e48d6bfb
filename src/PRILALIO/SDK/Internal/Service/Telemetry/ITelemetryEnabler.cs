/*
 * Reports whether telemetry is on and records the age check and legal-document viewing.
 */
using System.Threading.Tasks;
namespace PRILALIO.SDK.Internal.Service.Telemetry;

internal interface ITelemetryEnabler
{
    bool IsEnabled { get; }
    Task SetAgeCheckStatus(bool bPositive);
    Task SetAllLegalDocumentsViewedDone();
}
