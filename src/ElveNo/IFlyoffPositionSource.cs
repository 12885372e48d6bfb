namespace ElveNo
{
    /// <summary>
	/// Implemented by classes to serve as flyoff origination points
	/// </summary>
    public interface IFlyoffPositionSource
    {
        /// <summary>
        /// World position from which flyoff effects start.
        /// </summary>
        UnityEngine.Vector3 GetFlyoffPosition();
    }
}
