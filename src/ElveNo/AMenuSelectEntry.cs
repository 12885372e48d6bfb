namespace ElveNo
{
	/// <summary>
	/// One entry of an AMenu.
	/// </summary>
	public class AMenuSelectEntry
	{
	}
}
