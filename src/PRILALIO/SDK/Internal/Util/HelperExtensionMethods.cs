using System;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;

namespace PRILALIO.SDK.Internal.Util
{
    internal static class HelperExtensionMethods
    {
        /// <summary>
        /// Task extension method which executes an uppercontinuation when the task encounters an exception.
        /// </summary>
        /// <param name="task">The task being forgotten.</param>
        internal static void Forget(this Task task)
        {
            // Observing the fault keeps an unawaited task's exception from going unobserved; the
            // failure itself is discarded.
            task.ContinueWith(t => { }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Converts the string into a bool using string matching to determine if true or false is returned.
        /// </summary>
        internal static bool ParseBool(this string value)
        {
            // Matching is case-sensitive, so "True" or "yes" give false.
            return value != null && (value == "true" || value == "1");
        }

        /// <summary>
        /// Converts the string into a nullable DateTime, returning null when the input is missing or invalid.
        /// </summary>
        /// <param name="input">The value to be converted.</param>
        /// <param name="functionName">The method that is being executed when this method is called.</param>
        /// <param name="timeDescriptor">A description of the time value, used in the error log.</param>
        /// <param name="serviceName">The service that is being executed when this method is called.</param>
        /// <param name="logger">The service that is being accessed to issue logs.</param>
        /// <param name="fd">The flow data for the operation being performed.</param>
        internal static DateTime? ParseDateTime(this string input, string functionName, string timeDescriptor, string serviceName, ILogger logger = null, FlowData fd = null)
        {
            if (input == null)
                return null;

            // Uses the shared default culture rather than the thread culture, so parsing does not
            // depend on the device's locale.
            if (DateTime.TryParse(input, Contracts.StandardConstantValues.Defaults.Culture, System.Globalization.DateTimeStyles.None, out var dateTime)) 
                return dateTime;
            
            // Invalid. Ignore input and continue.
            logger?.Log($"Error parsing {timeDescriptor} in {serviceName}.{functionName} result. Invalid format: {input}", LogLevel.L3_Error, fd);
            return null;
        }

        /// <summary>
        /// Converts the string into a number.
        /// </summary>
        internal static int ParseIntOrDefault(this string value, int defaultValue = -1)
        {
            // Null, empty or out-of-range text such as "99999999999" all give defaultValue, which
            // is -1 unless supplied.
            if (!int.TryParse(value, out var input))
                return defaultValue;

            return input;
        }
    }
}
