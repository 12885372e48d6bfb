/*
 * Combines several results: it starts successful, and the first failing sub-result added turns it
 * failed and supplies its Error, which later failures do not replace.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts
{
	[Preserve]
	public class AggregateResult : Result
	{
		public IEnumerable<Result> SubResults => _subResults;

		private readonly List<Result> _subResults = new List<Result>();

		public AggregateResult()
		{
			Success = true;
		}

		public void Add([NotNull] Result result)
		{
			if(Success && !result.Success)
			{
				Success = false;
				this.Error = result.Error;
			}

			_subResults.Add(result);
		}
	}
}
