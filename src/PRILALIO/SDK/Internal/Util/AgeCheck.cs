/*
 * Produces an under-age result for the user, reports to telemetry whether the age check passed,
 * and returns the result. The result starts as Unknown. The telemetry call is made only when the
 * context's telemetry service is a TelemetryService.
 */
namespace PRILALIO.SDK.Internal.Util
{
    using Contracts;
    using Contracts.Enums;
    using Contracts.Internal;
    using Contracts.Util;
    using Enums;
    using System;
    using System.Threading.Tasks;
    using Service.Telemetry;

    internal class AgeCheck
    {
        private readonly Context _context;

        internal AgeCheck(Context internalContext)
        {
            _context = internalContext;
        }

        internal async Task<UserUnderAge> IsUserUnderAgeAsync(FlowData flowData = null)
        {
            FlowData ageFlowData = new FlowData(flowData);
            _context.Log("AgeCheck.IsUserUnderAgeAsync", LogLevel.L1_Debug, ageFlowData);
            
            var underAgeCheckResult = UserUnderAge.Unknown;
            
            //Update Telemetry with age check status
            var tService = _context.Telemetry;
            // True only when the result is something other than Unknown.
            var isUserAgeCheckPassed = underAgeCheckResult != UserUnderAge.Unknown;
            if (tService is TelemetryService)
            {
                await (tService as TelemetryService).SetAgeCheckStatus(isUserAgeCheckPassed).ConfigureAwait(false);
            }

            return underAgeCheckResult;
        }
    }
}
