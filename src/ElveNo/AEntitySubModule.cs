/*
 * An entity subclass whose game data change handler only defers to the base class.
 */
namespace ElveNo
{
	public class AEntitySubModule : AEntity
	{
		public override void OnGameDataChange(string dataName, float deltaVal)
		{
			base.OnGameDataChange(dataName, deltaVal);
		}
	}
}
