/*
 * Builds the Result for a cancellation: on success Error stays null; otherwise it carries the
 * cancelled-by-user code and a fixed message.
 */
using Errors = PRILALIO.SDK.Contracts.Enums.Errors;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;

namespace PRILALIO.SDK.Internal.Results;

internal static class ResultFactory
{
	public static Result CreateCancellationResult(bool success)
	{
		return new Result
		{
			Success = success,
			Error = (success ? null : new Error(Errors.Cancelled.ByUser, "Cancellation was requested by the user.", string.Empty))
		};
	}
}
