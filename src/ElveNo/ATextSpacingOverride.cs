using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Adjusts the spacing of the text on this object after its text changes.
	/// </summary>
	public class ATextSpacingOverride : MonoBehaviour
	{
		public void ApplyOverride()
		{
			throw new NotImplementedException("unwritten: ATextSpacingOverride.ApplyOverride");
		}
	}
}
