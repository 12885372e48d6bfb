/*
 * Enumerates billboard facing modes: none, XYZ axes, or XZ axes.
 */
namespace ElveNo
{
	public enum BillboardType
	{
		BT_NONE,
		BT_XYZ,
		BT_XZ
	}
}
