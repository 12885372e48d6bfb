/*
 * Holds battlefield presentation data for one terrain: decor layers and static prop names read
 * from XML, plus sprites loaded on demand from Unity Resources. The banner and battlefield sprites
 * are built from a prefix plus terrain ID, and fall back to default paths when missing. Each
 * sprite is cached on first load, so later calls return the cached one whatever terrainID is
 * passed.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace ElveNo
{
	public class ABattlefieldTerrain
	{
		// all these are loaded as needed of the form battlefield-terrainid
		private static string	cTerrainBannerPrefix = "BattleTerrain-";
		private static string	cTerrainBattlefieldPrefix = "Battlefield-";
		private static string	cDefaultBannerPath	= "Terrain/BattleTerrain-Default";
		private static string	cDefaultBattlefieldPath = "UI/Combat/battlefield-default";
		private static string	cDefaultStaticPropsPath = "UI/Combat/Props";


		private Sprite			BannerSprite;
		private Sprite			BattlefieldSprite;

		[XmlArrayItem(ElementName = "DecorLayer")]
		public List<ATerrainDecorLayer> BattlefieldDecor = new List<ATerrainDecorLayer>();

		[XmlArrayItem(ElementName = "StaticProp")]
		private List<string>	StaticPropPaths = new List<string>();

		[XmlArray(ElementName = "StaticPropPaths")]
		[XmlArrayItem(ElementName = "StaticProp")]
		public List<string> StaticPropPathsXml
		{
			get { return StaticPropPaths; }
			// A null list from XML becomes an empty list, so GetStaticProps can read its count.
			set { StaticPropPaths = value ?? new List<string>(); }
		}

		private List<Sprite>	StaticProps = new List<Sprite>();

		//-------------------------------------------------------
		private Sprite LoadSprite(string composedPath, string defaultSpritePath)
		{
			// Tries the composed path first, and the default when that path is empty or fails to
			// load; the result is null if the default is missing too.
			Sprite retval = null;

			if( !string.IsNullOrEmpty(composedPath))
			{
				retval = Resources.Load(composedPath, typeof(Sprite)) as Sprite;
			}

			if( retval == null)
			{
				retval = Resources.Load(defaultSpritePath, typeof(Sprite)) as Sprite;
			}

			return retval;
		}

		//-------------------------------------------------------
		public Sprite GetBannerSprite(string terrainID)
		{
			if( BannerSprite == null)
			{
				// Example: terrain ID Forest resolves to Terrain/BattleTerrain-Forest.
				string extended = string.Format("{0}{1}", cTerrainBannerPrefix, terrainID);
				string terrainSpritePath = string.Format("Terrain/{0}", extended);
				BannerSprite = LoadSprite(terrainSpritePath, cDefaultBannerPath);
			}
			return BannerSprite;
		}

		//-------------------------------------------------------
		public Sprite GetBattlefieldSprite(string terrainID)
		{
			if( BattlefieldSprite == null)
			{
				string extended = string.Format("{0}{1}", cTerrainBattlefieldPrefix, terrainID);
				string terrainSpritePath = string.Format("UI/Combat/{0}", extended);
				BattlefieldSprite = LoadSprite(terrainSpritePath, cDefaultBattlefieldPath);
			}
			return BattlefieldSprite;
		}

		//-------------------------------------------------------
		public List<Sprite> GetStaticProps()
		{
			// Props load once from UI/Combat/Props/<name>, and paths that fail to load are
			// skipped. If none load, loading is retried on the next call.
			if( StaticProps.Count == 0 && StaticPropPaths.Count > 0)
			{
				foreach( string curPropPath in StaticPropPaths)
				{
					Sprite curSprite = Resources.Load(string.Format("{0}/{1}", cDefaultStaticPropsPath, curPropPath), typeof(Sprite)) as Sprite;
					if( curSprite != null)
					{
						StaticProps.Add(curSprite);
					}
				}
			}
			return StaticProps;
		}
	}
}
