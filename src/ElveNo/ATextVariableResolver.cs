using System;

namespace ElveNo
{
	/// <summary>
	/// Resolves variable markup in display texts.
	/// </summary>
	public static class ATextVariableResolver
	{
		// The markup a card fills with its target ("[TARGET]", as in card effect payloads)
		public static string cTargetMarkup = "[TARGET]";

		public static bool HasTargetMarkup(string text)
		{
			return !string.IsNullOrEmpty(text) && text.Contains(cTargetMarkup);
		}

		/// <summary>
		/// With no card there is no target: the target markup becomes a generic word, and the
		/// other variables are filled for the player on screen.
		/// </summary>
		public static string ResolveVariablesWithoutCard(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}
			string result = text.Replace(cTargetMarkup, AStringTable.Instance.GetString("UI-TextVariable-Target"));
			return AGame.Instance.ApplyReplacementStrings(result, null);
		}
	}
}
