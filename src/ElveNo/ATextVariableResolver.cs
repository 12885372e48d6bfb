using System;

namespace ElveNo
{
	/// <summary>
	/// Resolves variable markup in display texts.
	/// </summary>
	public static class ATextVariableResolver
	{
		public static bool HasTargetMarkup(string text)
		{
			throw new NotImplementedException("unwritten: ATextVariableResolver.HasTargetMarkup");
		}

		public static string ResolveVariablesWithoutCard(string text)
		{
			throw new NotImplementedException("unwritten: ATextVariableResolver.ResolveVariablesWithoutCard");
		}
	}
}
