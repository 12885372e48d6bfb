namespace ElveNo
{
    /// <summary>
    /// Result of a cloud storage request; GameContext is the tag the caller passed with the request.
    /// </summary>
    public class ACloudServiceResult
    {
        public bool Success;
        public string GameContext;
        public string ErrorMsg;
    }
}
