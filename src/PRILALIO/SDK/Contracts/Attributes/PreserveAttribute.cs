using System;

namespace PRILALIO.SDK.Contracts.Attributes
{
	/// <summary>
	/// Marks code that must survive code stripping, since it may be reached only through
	/// reflection. It has no behaviour of its own.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public sealed class PreserveAttribute : Attribute
	{
	}
}
