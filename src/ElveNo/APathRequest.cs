using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// A path search queued while another one runs.
    /// </summary>
    public class APathRequest
    {
        public ATileCoord FromCoord;
        public ATileCoord ToCoord;
        public APathParams PathParams;
        public AEntityCharacter PathingEntity;
        public PathCompleteDelegate ResultDelegate;
        public Dictionary<int, float> ResultBuffer;
        public bool ShowWarnings;
    }
}
