using System;
using TMPro;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Adjusts the spacing of the text on this object after its text changes.
	/// </summary>
	public class ATextSpacingOverride : MonoBehaviour
	{
		// The text adjusted (the first text under this object when not set), its font size, and
		// the length that still fits at that size
		public TMP_Text Target;
		public float BaseFontSize = 36f;
		public int MaxCharacters = 12;

		/// <summary>
		/// A text longer than fits is set smaller in proportion; one that fits keeps the base size.
		/// </summary>
		public void ApplyOverride()
		{
			TMP_Text text = (Target != null) ? Target : GetComponentInChildren<TMP_Text>(true);
			if (text == null)
			{
				return;
			}
			int length = (text.text != null) ? text.text.Length : 0;
			text.fontSize = (length > MaxCharacters && MaxCharacters > 0) ? BaseFontSize * MaxCharacters / length : BaseFontSize;
		}
	}
}
