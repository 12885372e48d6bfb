/*
 * Base outcome of an SDK call: a request id, a success flag and an error. The copy constructor
 * shares the source's Error object rather than cloning it.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts
{
	[Preserve]
	public class Result
	{
		[Preserve]
		public string RequestId { get; set; }

		[Preserve]
		public bool Success { get; set; }

		[Preserve]
		public Error Error { get; set; }

		[Preserve]
		public Result()
		{
		}

		[Preserve]
		public Result(Result result)
		{
			RequestId = result.RequestId;
			Success = result.Success;
			Error = result.Error;
		}


		[Preserve]
		public static Result ResultSuccessful()
		{
			return new Result
			{
				Success = true
			};
		}
	}
}
