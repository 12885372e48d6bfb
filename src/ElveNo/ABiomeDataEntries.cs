/*
 * Plain data records for biome definitions read from XML: a value-range entry with required
 * terrain tags, a named float parameter, and a texture layer name-to-index pair.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace ElveNo
{

	//-----------------------------------------------------------------
	public class ABiomeDataEntry
	{
		public float			MinVal;
		public float			MaxVal = 1.0f;
		public string			Data;
		public BiomeDataEntryType	EntryType;

		// below value are set automatically during the loading process
		public int				MinPlace = -1;	
		public int				MaxPlace = -1;
		public int				MatchIndex = -1;
		[XmlArrayItem(ElementName="TerrainTag")]
		public List<string>		RequiredTerrainTags;

		//-------------------------------------------------------
		public string GetDebugTagText()
		{
			// Joins the required tags with a space after each one, including the last;
			// RequiredTerrainTags must be non-null.
			string retval = "";
			foreach(string tag in RequiredTerrainTags)
			{
				retval += tag;
				retval += " ";
			}
			return retval;
		}
	}

	//-----------------------------------------------------------------
	[Serializable]
	public class ABiomeDataParam
	{
		public string	ID;
		public float	Value;
	}

	[Serializable]
	public class ATerrainTextureLayerMapEntry
	{
		public string ID;
		public int Index;
	}
}
