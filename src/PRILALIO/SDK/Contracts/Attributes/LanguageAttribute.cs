using System;

namespace PRILALIO.SDK.Contracts.Attributes
{
	/// <summary>
	/// Gives a Language enum member the IETF tag to use instead of its name (e.g. "zh-Hant").
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class LanguageAttribute : Attribute
	{
		public LanguageAttribute(string languageString)
		{
			LanguageString = languageString;
		}

		public string LanguageString { get; }
	}
}
