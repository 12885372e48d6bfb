namespace ElveNo
{
	/// <summary>
	/// One entry of an AMenu.
	/// </summary>
	public class AMenuSelectEntry
	{
		// The entry's text and what the menu reports when it is chosen
		public string DisplayText;
		public string Payload;
	}
}
