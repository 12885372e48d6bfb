/*
 * Pairs a diplomatic relationship value with the sprite shown for it.
 */
using System;
using DataStoreKeyword = ATag.DataStoreKeyword;
using DataStoreKeywordCount = ATag.DataStoreKeywordCount;
using ParticleSystemSubEmitterProperties = UnityEngine.ParticleSystemSubEmitterProperties;
using TMP_ColorGradient = TMPro.TMP_ColorGradient;
using TMP_Dropdown = TMPro.TMP_Dropdown;
using TMP_FontAsset = TMPro.TMP_FontAsset;
using TMP_InputField = TMPro.TMP_InputField;
using TMP_Text = TMPro.TMP_Text;
using TMP_VertexDataUpdateFlags = TMPro.TMP_VertexDataUpdateFlags;
using TMPro_FontAssetUtilities = TMPro.TMPro_FontAssetUtilities;



using UnityEngine;
using UnityEngine.UI;



using TMPro;


using Ceras;
using Ceras.Formatters;





namespace ElveNo
{
	/// <summary>
	/// Serializable lets Unity store both public fields, so instances can be edited in the
	/// inspector, including as elements of an array or list on a component.
	/// </summary>
	[Serializable]
	public class ADiplomacyIconMapping
	{
		public DiplomaticRelationship DipRel;
		public Sprite Icon;
	}
}
