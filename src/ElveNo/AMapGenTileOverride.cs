/*
 * Plain data record pairing a tile ID and tag with an override value.
 */
namespace ElveNo
{
	public class AMapGenTileOverride
	{
		public string	TileID;
		public string	TileTag;
		public float	OverrideValue;

			

		public AMapGenTileOverride()
		{
		}
	}
}
