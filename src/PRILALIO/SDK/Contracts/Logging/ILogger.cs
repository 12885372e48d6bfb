/*
 * Logging contract with one Log call that takes a message, a level that defaults to L1_Debug, and
 * optional FlowData.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;

namespace PRILALIO.SDK.Contracts.Logging
{
    [Preserve]
    public interface ILogger
    {
        void Log(string msg, LogLevel logLevel = LogLevel.L1_Debug, FlowData flowData = null);
    }
}
