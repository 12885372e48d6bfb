/*
 * Writes to Unity's Debug.Log when a message's level reaches the threshold set at construction.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Service;
using PRILALIO.SDK.Contracts.StandardConstantValues;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PRILALIO.SDK.Internal.Logging
{
    internal class Logger : ILogger
    {
        private readonly LogLevel _logLevel;
        private static string[] LogNames = {"L0_Info___", "L1_Debug__", "L2_Warning", "L3_Error__", "L4_Fatal__"};

        public Logger(LogLevel? logLevel)
        {
            // A null level falls back to L3_Error.
            _logLevel = logLevel ?? LogLevel.L3_Error;
        }

        public void Log(string msg, LogLevel logLevel = LogLevel.L1_Debug, FlowData flowData = null)
        {
            // For example, with threshold L3_Error an L1_Debug call is dropped; L9_None on either
            // side silences output.
            if (logLevel < _logLevel || _logLevel == LogLevel.L9_None || logLevel == LogLevel.L9_None) return;
            msg = string.Format(Defaults.Culture, "{0} {1}", flowData == null ? "" : flowData.Id, msg);
            // For example, flow id abc, text x and level L3_Error give "[L3_Error__]abc x";
            // without flowData the text starts with a space.
            Debug.Log(string.Format(Defaults.Culture, "[{0}]{1}", LogNames[(int) logLevel], msg));
        }
    }
}
